/*
 * Exposes a Java utility class and its nested machine-specs class to managed code through JNI.
 * Each static method packs its arguments into a stack-allocated JniArgumentValue array and invokes
 * the Java static method through the shared _members table, keyed by name plus JNI signature. It
 * then wraps the returned local reference as a managed string, array, peer object or bool, taking
 * ownership so the reference is released. MachineSpecs properties read or write the Java instance
 * fields directly on every get or set, so no values are held on the managed side.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Org.Videolan.Libvlc.Util {
	[global::Android.Runtime.Register ("org/videolan/libvlc/util/VLCUtil", DoNotGenerateAcw=true)]
	public class VLCUtil : global::Java.Lang.Object {
		/// <summary>
		/// Binds this managed type to the Java class by its JNI name; every method lookup below
		/// resolves through this table using "name.signature" keys.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("org/videolan/libvlc/util/VLCUtil", typeof (VLCUtil));
		/// <summary>
		/// Handle of the Java class reference held by _members, the same handle ThresholdClass
		/// returns.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Together with ThresholdType, reports this class's Java class handle and managed type to
		/// the base Java.Lang.Object.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an already existing Java object handle instead of creating one; transfer states
		/// whether this peer takes over that reference.
		/// </summary>
		protected VLCUtil (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe VLCUtil () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero Handle means a Java object is already attached to this peer, so no second
			// Java instance is created.
			if (Handle != IntPtr.Zero)
				return;
			// Creation is split in two: the start call returns a local reference for the ()V
			// constructor, and SetHandle must bind it to this peer before FinishCreateInstance is
			// called with this.
			JniObjectReference __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		[Register ("TAG")]
		public const string Tag = (string) "VLC/LibVLC/Util";

		public static unsafe string ErrorMsg {
				[Register ("getErrorMsg", "()Ljava/lang/String;", "")]
				get {
					// Each read calls the Java static getter again; the returned local reference
					// is converted to a managed string and released through TransferLocalRef.
					return JNIEnv.GetString (_members.StaticMethods.InvokeObjectMethod ("getErrorMsg.()Ljava/lang/String;", null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[Register ("UriFromMrl", "(Ljava/lang/String;)Landroid/net/Uri;", "")]
		public static unsafe global::Android.Net.Uri UriFromMrl (string mrl)
		{
			// The managed string becomes a JNI local reference owned by this method, so the
			// finally block deletes it even when the Java call throws.
			IntPtr native_mrl = JNIEnv.NewString (mrl);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_mrl);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("UriFromMrl.(Ljava/lang/String;)Landroid/net/Uri;", __args);
				// Wraps the returned Uri reference in a managed peer, handing the local reference
				// over to it.
				return global::Java.Lang.Object.GetObject<global::Android.Net.Uri> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_mrl);
			}
		}

		[Register ("encodeVLCString", "(Ljava/lang/String;)Ljava/lang/String;", "")]
		public static unsafe string EncodeVLCString (string mrl)
		{
			// Same ownership pattern as UriFromMrl: the temporary Java string is always deleted in
			// finally, while the result string is released by TransferLocalRef.
			IntPtr native_mrl = JNIEnv.NewString (mrl);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_mrl);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("encodeVLCString.(Ljava/lang/String;)Ljava/lang/String;", __args);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_mrl);
			}
		}

		[Register ("encodeVLCUri", "(Landroid/net/Uri;)Ljava/lang/String;", "")]
		public static unsafe string EncodeVLCUri (global::Android.Net.Uri uri)
		{
			const string __id = "encodeVLCUri.(Landroid/net/Uri;)Ljava/lang/String;";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null uri is sent as a zero handle, which Java sees as null. A non-null uri passes
			// its existing handle, which this method does not own and therefore does not delete.
			__args [0] = new JniArgumentValue ((object) uri == null ? IntPtr.Zero : ((global::Java.Lang.Object) uri).Handle);
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
			return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		[Register ("getABIList", "()[Ljava/lang/String;", "")]
		public static unsafe string[] GetABIList ()
		{
			// The returned Java String[] is converted into a managed string array; typeof(string)
			// selects the element conversion, and the array's local reference is released.
			return (string[]) JNIEnv.GetArray (_members.StaticMethods.InvokeObjectMethod ("getABIList.()[Ljava/lang/String;", null).Handle, JniHandleOwnership.TransferLocalRef, typeof (string));
		}

		[Register ("getABIList21", "()[Ljava/lang/String;", "")]
		public static unsafe string[] GetABIList21 ()
		{
			// Same conversion as GetABIList, but it calls the separate Java method getABIList21.
			return (string[]) JNIEnv.GetArray (_members.StaticMethods.InvokeObjectMethod ("getABIList21.()[Ljava/lang/String;", null).Handle, JniHandleOwnership.TransferLocalRef, typeof (string));
		}

		[Register ("getMachineSpecs", "()Lorg/videolan/libvlc/util/VLCUtil$MachineSpecs;", "")]
		public static unsafe global::Org.Videolan.Libvlc.Util.VLCUtil.MachineSpecs GetMachineSpecs ()
		{
			// Returns a MachineSpecs peer around the Java object; its fields are then read live
			// through the properties below.
			return global::Java.Lang.Object.GetObject<global::Org.Videolan.Libvlc.Util.VLCUtil.MachineSpecs> (_members.StaticMethods.InvokeObjectMethod ("getMachineSpecs.()Lorg/videolan/libvlc/util/VLCUtil$MachineSpecs;", null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		[Register ("hasCompatibleCPU", "(Landroid/content/Context;)Z", "")]
		public static unsafe bool HasCompatibleCPU (global::Android.Content.Context context)
		{
			const string __id = "hasCompatibleCPU.(Landroid/content/Context;)Z";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// Same null-to-zero-handle mapping as EncodeVLCUri; the JNI boolean result is returned
			// directly without any reference to release.
			__args [0] = new JniArgumentValue ((object) context == null ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
			bool __rm = _members.StaticMethods.InvokeBooleanMethod (__id, __args);
			return __rm;
		}

		/// <summary>
		/// Managed view of the nested Java class, with its own member table keyed by the nested
		/// class's JNI name.
		/// </summary>
		[global::Android.Runtime.Register ("org/videolan/libvlc/util/VLCUtil$MachineSpecs", DoNotGenerateAcw=true)]
		public class MachineSpecs : global::Java.Lang.Object {

			[Register ("bogoMIPS")]
			public float BogoMIPS {
				get {
					const string __id = "bogoMIPS.F";

					// Reads the Java field on every get, so a change made on the Java side is
					// visible at once.
					var __v = _members.InstanceFields.GetSingleValue (__id, this);
					return __v;
				}
				set {
					const string __id = "bogoMIPS.F";

					// Writes straight into the Java object's field; nothing is stored in this
					// managed peer.
					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			[Register ("frequency")]
			public float Frequency {
				get {
					const string __id = "frequency.F";

					var __v = _members.InstanceFields.GetSingleValue (__id, this);
					return __v;
				}
				set {
					const string __id = "frequency.F";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			[Register ("hasArmV6")]
			public bool HasArmV6 {
				get {
					const string __id = "hasArmV6.Z";

					var __v = _members.InstanceFields.GetBooleanValue (__id, this);
					return __v;
				}
				set {
					const string __id = "hasArmV6.Z";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			[Register ("hasArmV7")]
			public bool HasArmV7 {
				get {
					const string __id = "hasArmV7.Z";

					var __v = _members.InstanceFields.GetBooleanValue (__id, this);
					return __v;
				}
				set {
					const string __id = "hasArmV7.Z";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			[Register ("hasFpu")]
			public bool HasFpu {
				get {
					const string __id = "hasFpu.Z";

					var __v = _members.InstanceFields.GetBooleanValue (__id, this);
					return __v;
				}
				set {
					const string __id = "hasFpu.Z";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			[Register ("hasMips")]
			public bool HasMips {
				get {
					const string __id = "hasMips.Z";

					var __v = _members.InstanceFields.GetBooleanValue (__id, this);
					return __v;
				}
				set {
					const string __id = "hasMips.Z";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			[Register ("hasNeon")]
			public bool HasNeon {
				get {
					const string __id = "hasNeon.Z";

					var __v = _members.InstanceFields.GetBooleanValue (__id, this);
					return __v;
				}
				set {
					const string __id = "hasNeon.Z";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			[Register ("hasX86")]
			public bool HasX86 {
				get {
					const string __id = "hasX86.Z";

					var __v = _members.InstanceFields.GetBooleanValue (__id, this);
					return __v;
				}
				set {
					const string __id = "hasX86.Z";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			[Register ("is64bits")]
			public bool Is64bits {
				get {
					const string __id = "is64bits.Z";

					var __v = _members.InstanceFields.GetBooleanValue (__id, this);
					return __v;
				}
				set {
					const string __id = "is64bits.Z";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			/// <summary>
			/// Same live field access as the other properties, using the int accessors.
			/// </summary>
			[Register ("processors")]
			public int Processors {
				get {
					const string __id = "processors.I";

					var __v = _members.InstanceFields.GetInt32Value (__id, this);
					return __v;
				}
				set {
					const string __id = "processors.I";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			/// <summary>
			/// Inside MachineSpecs this declaration hides the outer VLCUtil._members, so every
			/// property above resolves its field ids against the nested Java class.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("org/videolan/libvlc/util/VLCUtil$MachineSpecs", typeof (MachineSpecs));
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			protected MachineSpecs (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			[global::Android.Runtime.Register (".ctor", "()V", "")]
			public unsafe MachineSpecs () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// Same guard as in the outer constructor: a Java object that is already attached
				// stops creation of a new one.
				if (Handle != IntPtr.Zero)
					return;
				JniObjectReference __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			}
		}
	}
}
