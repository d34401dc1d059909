// Stands in for Mono.Android's JNI runtime (Android.Runtime, Java.Interop) as the libvlc binding calls it. The JVM (Jvm) is
// a handle table over C# objects: strings, arrays, JavaSide.* classes (JavaSide.cs) and Acws; ids go by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Android.Runtime;
using Java.Interop;

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class RegisterAttribute(string name, string signature = null, string connector = null) : Attribute
	{
		public string Name => name;
		public string Signature => signature;
		public string Connector => connector;
		public bool DoNotGenerateAcw { get; set; }
	}

	public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

	public sealed class GeneratedEnumAttribute : Attribute { }

	// Renumbers library resource ids: the stand-in app has one resource set, nothing to renumber.
	public static class ResourceIdManager
	{
		public static void UpdateIdValues() { }
	}

	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	/// <summary>
	/// Only bool and float constructors exist in this stub, unlike Mono.Android's JValue, which
	/// also takes int, long, double, char, short, byte, IntPtr and Java objects.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 8)]
	public struct JValue
	{
		[FieldOffset(0)] int i;
		[FieldOffset(0)] float f;
		public JValue(bool value) : this() => i = value ? 1 : 0;
		public JValue(float value) : this() => f = value;
	}

	public static class JNINativeWrapper
	{
		/// <summary>
		/// Returns the same delegate in this stub, so an exception thrown in a connector's handler
		/// reaches the managed caller unchanged. Mono.Android's CreateDelegate wraps the delegate
		/// in a catch that hands any exception to the Android runtime's unhandled-exception
		/// handling instead.
		/// </summary>
		public static Delegate CreateDelegate(Delegate dlg) => dlg;
	}

	public class XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : JniPeerMembers(jniPeerTypeName, managedPeerType);

	public static unsafe class JNIEnv
	{
		public static IntPtr NewString(string text) => Jvm.NewRef(text, false);
		public static IntPtr NewGlobalRef(IntPtr handle) => Jvm.NewRef(Jvm.Deref(handle), true);
		public static void DeleteLocalRef(IntPtr handle) => Jvm.DeleteRef(handle, false);
		public static void DeleteGlobalRef(IntPtr handle) => Jvm.DeleteRef(handle, true);

		public static string GetString(IntPtr handle, JniHandleOwnership transfer) => (string)Jvm.Take(handle, transfer);

		public static Array GetArray(IntPtr handle, JniHandleOwnership transfer, Type elementType)
		{
			var source = (Array)Jvm.Take(handle, transfer);
			var result = source == null ? null : Array.CreateInstance(elementType, source.Length);
			for (int i = 0; i < result?.Length; i++)
				result.SetValue(elementType == typeof(string) ? source.GetValue(i) : Java.Lang.Object.GetObject(Jvm.NewRef(source.GetValue(i), false), JniHandleOwnership.TransferLocalRef, elementType), i);
			return result;
		}

		public static IntPtr GetObjectClass(IntPtr handle) => Jvm.NewRef(Jvm.ClassOf(Jvm.Deref(handle)), false);
		public static string GetClassNameFromInstance(IntPtr handle) => Jvm.ClassOf(Jvm.Deref(handle)).Name.Replace('/', '.');
		/// <summary>
		/// A null handle gives false in this stub, because Deref(0) is null and
		/// IsInstanceOfType(null) is false. JNI's IsInstanceOf returns true for a null object,
		/// which can be cast to any class.
		/// </summary>
		public static bool IsInstanceOf(IntPtr handle, IntPtr klass) => Jvm.IsInstanceOf(Jvm.Deref(handle), (Jvm.JClass)Jvm.Deref(klass));

		// A method id is a global reference to "name(sig)".
		public static IntPtr GetMethodID(IntPtr klass, string name, string sig) => Jvm.NewRef(name + sig, true);

		public static void CallVoidMethod(IntPtr handle, IntPtr methodId, JValue* args)
		{
			var id = (string)Jvm.Deref(methodId);
			string sig = id.Substring(id.IndexOf('('));
			Jvm.Call(Jvm.Deref(handle), id.Substring(0, id.Length - sig.Length), sig, Jvm.Decode(sig, (JniArgumentValue*)args));
		}

		public static IntPtr StartCreateInstance(string jniClassName, string sig) => Jvm.New(Jvm.FindClass(jniClassName), sig, null);
		public static void FinishCreateInstance(IntPtr instance, string sig) { }
	}
}

namespace Java.Interop
{
	public interface IJavaPeerable : IDisposable
	{
		JniObjectReference PeerReference { get; }
	}

	public readonly record struct JniObjectReference(IntPtr Handle);

	[StructLayout(LayoutKind.Explicit)]
	public struct JniArgumentValue
	{
		[FieldOffset(0)] internal int i;
		[FieldOffset(0)] internal float f;
		[FieldOffset(0)] internal IntPtr l;
		/// <summary>
		/// Only IntPtr and int constructors exist in this stub, so a float argument must be written
		/// to the f field directly. Java.Interop's JniArgumentValue also has constructors for bool,
		/// float, long, double and the other primitives.
		/// </summary>
		public JniArgumentValue(IntPtr value) : this() => l = value;
		public JniArgumentValue(int value) : this() => i = value;
	}

	public sealed record JniType(JniObjectReference PeerReference);

	public class JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
	{
		JniType type;
		internal Jvm.JClass Class => (Jvm.JClass)Jvm.Deref(JniPeerType.PeerReference.Handle);
		public JniType JniPeerType => type ??= new(new(Jvm.NewRef(Jvm.FindClass(jniPeerTypeName), true)));
		public Type ManagedPeerType => managedPeerType;
		public JniInstanceMethods InstanceMethods => new(this);
		public JniStaticMethods StaticMethods => new(this);
		public JniInstanceFields InstanceFields => new();
		public JniStaticFields StaticFields => new(Class);
	}

	public sealed unsafe class JniInstanceMethods(JniPeerMembers members)
	{
		public JniObjectReference StartCreateInstance(string ctorSig, Type declaringType, JniArgumentValue* args)
			=> new(Jvm.New(members.Class, ctorSig, args));
		public void FinishCreateInstance(string ctorSig, IJavaPeerable self, JniArgumentValue* args) { }
		public void InvokeVirtualVoidMethod(string id, IJavaPeerable self, JniArgumentValue* args) => Jvm.Invoke(null, self, id, args);
		public int InvokeVirtualInt32Method(string id, IJavaPeerable self, JniArgumentValue* args) => (int)Jvm.Invoke(null, self, id, args);
	}

	public sealed unsafe class JniStaticMethods(JniPeerMembers members)
	{
		public JniObjectReference InvokeObjectMethod(string id, JniArgumentValue* args)
			=> new(Jvm.NewRef(Jvm.Invoke(members.Class, null, id, args), false));
		public bool InvokeBooleanMethod(string id, JniArgumentValue* args) => (bool)Jvm.Invoke(members.Class, null, id, args);
	}

	public sealed class JniStaticFields(Jvm.JClass klass)
	{
		public JniObjectReference GetObjectValue(string id) => new(Jvm.NewRef(Jvm.Field(klass.Impl, id).GetValue(null), false));
	}

	public sealed class JniInstanceFields
	{
		static object Get(string id, IJavaPeerable self) => Field(id, self, out var o).GetValue(o);
		static void Set(string id, IJavaPeerable self, object value) => Field(id, self, out var o).SetValue(o, value);
		static FieldInfo Field(string id, IJavaPeerable self, out object o) => Jvm.Field((o = Jvm.Deref(self.PeerReference.Handle)).GetType(), id);

		public float GetSingleValue(string id, IJavaPeerable self) => (float)Get(id, self);
		public bool GetBooleanValue(string id, IJavaPeerable self) => (bool)Get(id, self);
		public int GetInt32Value(string id, IJavaPeerable self) => (int)Get(id, self);
		public void SetValue(string id, IJavaPeerable self, float value) => Set(id, self, value);
		public void SetValue(string id, IJavaPeerable self, bool value) => Set(id, self, value);
		public void SetValue(string id, IJavaPeerable self, int value) => Set(id, self, value);
	}

	// The stand-in JVM; public so that callers can hand over a Java-side object (NewLocalRef) and count references.
	public static unsafe class Jvm
	{
		public sealed record JClass(string Name, Type Impl);

		// A Java object implemented by managed code (Android Callable Wrapper): its peer does the work.
		public sealed record Acw(string ClassName);

		static readonly object gate = new object();
		static readonly Dictionary<IntPtr, (object Target, bool Global)> refs = new();
		static readonly Dictionary<object, Java.Lang.Object> peers = new(ReferenceEqualityComparer.Instance);
		static readonly Dictionary<string, JClass> classes = new();
		static nint last;

		public static int LocalRefCount { get { lock (gate) return refs.Values.Count(r => !r.Global); } }

		public static IntPtr NewLocalRef(object target) => NewRef(target, false);

		internal static IntPtr NewRef(object target, bool global)
		{
			lock (gate)
				return target == null ? 0 : Add(++last, (target, global));
		}

		static IntPtr Add(IntPtr handle, (object, bool) r)
		{
			refs.Add(handle, r);
			return handle;
		}

		// An unknown handle throws: a double delete or a use after delete.
		public static object Deref(IntPtr handle)
		{
			lock (gate)
				return handle == 0 ? null : refs.TryGetValue(handle, out var r) ? r.Target : throw new InvalidOperationException($"JNI ERROR: bad reference {handle}");
		}

		internal static void DeleteRef(IntPtr handle, bool global)
		{
			lock (gate)
				if (handle != 0 && !(refs.TryGetValue(handle, out var r) && r.Global == global && refs.Remove(handle)))
					throw new InvalidOperationException($"JNI ERROR: bad reference {handle}");
		}

		internal static object Take(IntPtr handle, JniHandleOwnership transfer)
		{
			var target = Deref(handle);
			if (transfer != JniHandleOwnership.DoNotTransfer)
				DeleteRef(handle, transfer == JniHandleOwnership.TransferGlobalRef);
			return target;
		}

		internal static void Attach(object target, Java.Lang.Object peer) { lock (gate) peers[target] = peer; }
		internal static void Detach(object target, Java.Lang.Object peer) { lock (gate) if (peers.GetValueOrDefault(target) == peer) peers.Remove(target); }
		internal static Java.Lang.Object PeerOf(object target) { lock (gate) return target == null ? null : peers.GetValueOrDefault(target); }

		public static JClass FindClass(string name)
		{
			lock (gate) {
				if (!classes.TryGetValue(name, out var klass))
					classes[name] = klass = new JClass(name, name == "java/lang/String" ? typeof(string) : name == "java/lang/Object" ? typeof(object)
						: typeof(Jvm).Assembly.GetType("JavaSide." + name.Replace('/', '.').Replace('$', '+')));
				return klass;
			}
		}

		internal static JClass ClassOf(object target) => FindClass(target is Acw acw ? acw.ClassName : target is string ? "java/lang/String"
			: target.GetType().FullName.Substring("JavaSide.".Length).Replace('.', '/').Replace('+', '$'));

		internal static bool IsInstanceOf(object target, JClass klass) => target is Acw acw ? acw.ClassName == klass.Name : klass.Impl?.IsInstanceOfType(target) == true;

		internal static string AcwName(Type type) => type.GetCustomAttribute<RegisterAttribute>(false) is { DoNotGenerateAcw: false } r ? r.Name : "acw/" + type.FullName;

		static List<string> Params(string sig)
		{
			var list = new List<string>();
			for (int i = 1; sig[i] != ')';) {
				int start = i;
				while (sig[i] == '[')
					i++;
				i = sig[i] == 'L' ? sig.IndexOf(';', i) + 1 : i + 1;
				list.Add(sig.Substring(start, i - start));
			}
			return list;
		}

		internal static object[] Decode(string sig, JniArgumentValue* args)
			=> Params(sig).Select((p, i) => p == "Z" ? args[i].i != 0 : p == "I" ? args[i].i : p == "F" ? args[i].f : Deref(args[i].l)).ToArray();

		static bool Fits(Type type, string code) => code switch {
			"Z" => type == typeof(bool),
			"I" => type == typeof(int),
			"F" => type == typeof(float),
			_ => !type.IsValueType && (type == typeof(object) || (code[0] == 'L' ? FindClass(code.Substring(1, code.Length - 2)).Impl : null) is Type t && type.IsAssignableFrom(t)),
		};

		static T Pick<T>(IEnumerable<T> members, string sig) where T : MethodBase
		{
			var ps = Params(sig);
			return members.FirstOrDefault(m => m.GetParameters().Length == ps.Count && m.GetParameters().Zip(ps).All(p => Fits(p.First.ParameterType, p.Second)));
		}

		static object Run(MethodBase method, object target, object[] args)
		{
			try {
				return method is ConstructorInfo ctor ? ctor.Invoke(args) : method.Invoke(target, args);
			} catch (TargetInvocationException e) {
				ExceptionDispatchInfo.Throw(e.InnerException);
				throw;
			}
		}

		internal static IntPtr New(JClass klass, string sig, JniArgumentValue* args)
		{
			if (klass.Impl == null)
				return klass.Name.StartsWith("mono/") ? NewRef(new Acw(klass.Name), false) : throw new TypeLoadException("java.lang.NoClassDefFoundError: " + klass.Name);
			var ctor = Pick(klass.Impl.GetConstructors(), sig) ?? throw new MissingMethodException($"java.lang.NoSuchMethodError: {klass.Name}.<init>{sig}");
			return NewRef(Run(ctor, null, Decode(sig, args)), false);
		}

		// A binding call: on `self`, or on the class when self is null.
		internal static object Invoke(JClass klass, IJavaPeerable self, string id, JniArgumentValue* args)
		{
			string name = id.Substring(0, id.IndexOf('.')), sig = id.Substring(name.Length + 1);
			var target = Deref(self?.PeerReference.Handle ?? 0);
			return target == null ? CallOn(klass.Impl, null, name, sig, Decode(sig, args)) : Call(target, name, sig, Decode(sig, args));
		}

		// A Java call on `target`: reflection on a JavaSide object, or the binding's [Register] connector for an Acw.
		public static object Call(object target, string name, string sig, params object[] args)
			=> target is Acw acw ? CallManaged(PeerOf(acw), name, sig, args) : CallOn(target.GetType(), target, name, sig, args);

		static object CallOn(Type type, object target, string name, string sig, object[] args)
		{
			var flags = BindingFlags.Public | BindingFlags.FlattenHierarchy | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			var method = Pick(type.GetMethods(flags).Where(m => m.Name == name), sig)
				?? throw new MissingMethodException($"java.lang.NoSuchMethodError: {type.Name}.{name}{sig}");
			return Run(method, target, args);
		}

		internal static FieldInfo Field(Type type, string id)
			=> type.GetField(id.Substring(0, id.IndexOf('.'))) ?? throw new MissingFieldException("java.lang.NoSuchFieldError: " + id);

		static object CallManaged(Java.Lang.Object peer, string name, string sig, object[] args)
		{
			var type = peer.GetType();
			var method = type.GetMethods().Concat(type.GetInterfaces().SelectMany(i => i.GetMethods())).Select(m => m.GetBaseDefinition())
				.FirstOrDefault(m => m.GetCustomAttribute<RegisterAttribute>() is { } r && r.Name == name && r.Signature == sig)
				?? throw new MissingMethodException($"java.lang.AbstractMethodError: {peer.GetType()}.{name}{sig}");
			var connector = method.GetCustomAttribute<RegisterAttribute>().Connector.Split(':');
			var owner = connector.Length == 1 ? method.DeclaringType : method.DeclaringType.Assembly.GetType(connector[1].Split(',')[0].Replace('/', '+'), true);
			var handler = (Delegate)owner.GetMethod(connector[0], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
			// JNI passes (env, this, args): objects as local references that live for the call.
			var callArgs = args.Prepend(Deref(peer.Handle)).Select(a => a is ValueType ? a : NewRef(a, false)).ToArray();
			try {
				return Run(handler.Method, handler.Target, callArgs.Prepend(IntPtr.Zero).ToArray());
			} finally {
				foreach (var r in callArgs.OfType<IntPtr>())
					DeleteRef(r, false);
			}
		}
	}
}
