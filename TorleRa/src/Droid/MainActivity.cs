/*
 * Serves as the Android entry point and platform layer for a Xamarin.Forms app: it sets up the
 * app, registers `Device` as the `IChatDelegate` service, and registers custom renderers for three
 * Forms views. `MainActivity` initializes the popup plugin, Forms, `Device` and the HTTP client
 * factory, then loads `App`. `HtmlFormattedLabelRenderer` turns a label's style and text into an
 * HTML paragraph and shows it as a spannable with clickable links. `UserStreamViewRenderer` shows
 * a user's picture under a `TextureView` and plays the user's stream. It does this by having
 * `WatchAsFlv` write separate audio and video FLV data into two pipes, which two `FlvPlayer`
 * instances read through `Delegate`. `Start` and `Stop` follow changes to the element, its `User`
 * and that user's `Stream`.
 */
using System;
using System.Buffers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using WeldaFen;
using TeldeNix.API;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using AndroidAppCompat = Xamarin.Forms.Platform.Android.FormsAppCompatActivity;
using ModernHttpClient;
using Plugin.Permissions;
using Com.Videoplayer.Vlc;
using Android.Hardware.Camera2;
using Android.Runtime;
using Android.Media;
using System.Threading.Tasks;
using Android.OS;
using Android.Text;
using System.Net.Http;
using System.Net;
using Android.Views;
using Android.Widget;
using Android.Util;
using TorleRa.ViewModels;
using TorleRa.Droid.CustomRenderers;
using Xamarin.Forms.Platform.Android;
using RtmpSharp.Net.Extensions.FLV;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

[assembly: Dependency(typeof(TorleRa.Droid.Device))]
[assembly: ExportRenderer(typeof(HtmlFormattedLabel), typeof(HtmlFormattedLabelRenderer))]
[assembly: ExportRenderer(typeof(UserStreamView), typeof(UserStreamViewRenderer))]
[assembly: ExportRenderer(typeof(TorleRa.Views.ChatEntry), typeof(ChatEntryRenderer))]

namespace TorleRa.Droid
{
    /// <summary>
    /// Listing `ScreenSize` and `Orientation` in `ConfigurationChanges` means rotation does not
    /// recreate the activity, so `OnCreate` is not rerun on rotation. The manifest asks for resize,
    /// but `OnCreate` later sets the Forms application's soft input mode to pan.
    /// </summary>
    [Activity(Label = "AlbeNor", Icon = "@mipmap/ic_launcher", Theme="@style/MyTheme.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateVisible)]
    public class MainActivity : AndroidAppCompat
    {

        /// <summary>
        /// True only while `DispatchTouchEvent` runs the base dispatch, and only when the focused
        /// view's parent is a `ChatEntryRenderer` whose `ChatEntry` has `KeepOpen` set. In that
        /// window the `CurrentFocus` override returns null.
        /// </summary>
        private bool _lieAboutCurrentFocus;

        /// <summary>
        /// Assigned to `App.HttpClientFactory`, so each call builds a new client on
        /// `NativeMessageHandler` with the caller's redirect setting and cookie container, and with
        /// caching disabled.
        /// </summary>
        private HttpClient CreateHttpClient(bool allowAutoRedirect, CookieContainer cookieContainer)
        {
            return new HttpClient(new NativeMessageHandler
            {
                AllowAutoRedirect = allowAutoRedirect,
                CookieContainer = cookieContainer,
                DisableCaching = true
            });
        }
        /// <summary>
        /// Order matters here. The tab and toolbar layouts must be set before `base.OnCreate`, and
        /// the splash theme is swapped for `MyTheme` after it. `Forms.Init` must precede
        /// `DependencyService.Get`, whose result is cast to `Device` (the type registered by the
        /// assembly attribute) so its camera and microphone counts are filled before `App` is
        /// built. The client factory is also set before `new App()`.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(bundle);
            Rg.Plugins.Popup.Popup.Init(this, bundle);
            SetTheme(Resource.Style.MyTheme);
            Forms.Init(this, bundle);
            ((Device)DependencyService.Get<WeldaFen.IChatDelegate>()).Init(this);
            App.HttpClientFactory = CreateHttpClient;
            LoadApplication(new App());
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);
            CrossCurrentActivity.Current.Init(this, bundle);
        }

        public override void OnBackPressed()
        {
            // The popup plugin sees the back press first, and the activity's own back handling
            // runs through the callback.
            Rg.Plugins.Popup.Popup.SendBackPressed(() => base.OnBackPressed());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Forwards permission results to `Plugin.Permissions` so its pending permission
            // requests can complete.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            // Example: if a chat entry with `KeepOpen` true has focus, any code in the base
            // dispatch that reads `CurrentFocus` sees no focused view. The flag is cleared
            // straight after, so later reads get the real focus.
            _lieAboutCurrentFocus = (this.CurrentFocus?.Parent as ChatEntryRenderer)?.ChatEntry?.KeepOpen == true;
            var returnBase = base.DispatchTouchEvent(ev);
            _lieAboutCurrentFocus = false;
            return returnBase;
        }

        /// <summary>
        /// Returns null only during the window set up by `DispatchTouchEvent`, and otherwise
        /// returns the real focused view.
        /// </summary>
        public override Android.Views.View CurrentFocus
        {
            get
            {
                if (_lieAboutCurrentFocus)
                    return null;
                else 
                    return base.CurrentFocus;
            }
        }
    }

    namespace CustomRenderers
    {
        public class HtmlFormattedLabelRenderer : LabelRenderer
        {
            public HtmlFormattedLabelRenderer(Android.Content.Context context) : base(context)
            {             
            }
         
            /// <summary>
            /// The HTML is built from the label's properties as they stand when the element is
            /// attached.
            /// </summary>
            protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
            {
                base.OnElementChanged(e);
                var senderLabel = (ViewModels.HtmlFormattedLabel)Element;
                if (senderLabel == null)
                {
                    return;
                }

                // Forms color channels run from 0 to 1 and are scaled and truncated to 0 to 255.
                // For example, R = 0.5 gives 127.
                int r = (int)(senderLabel.TextColor.R * 255);
                int g = (int)(senderLabel.TextColor.G * 255);
                int b = (int)(senderLabel.TextColor.B * 255);
                // Any alignment not matched by the switch keeps the value "baseline".
                string halign = "baseline";
                switch (senderLabel.HorizontalTextAlignment)
                {
                    case Xamarin.Forms.TextAlignment.Start:
                        halign = "left"; break;
                    case Xamarin.Forms.TextAlignment.Center:
                        halign = "center"; break;
                    case Xamarin.Forms.TextAlignment.End:
                        halign = "right"; break;
                }

                string valign = "baseline";
                switch (senderLabel.VerticalTextAlignment)
                {
                    case Xamarin.Forms.TextAlignment.Start:
                        valign = "top"; break;
                    case Xamarin.Forms.TextAlignment.Center:
                        valign = "middle"; break;
                    case Xamarin.Forms.TextAlignment.End:
                        valign = "bottom"; break;
                }
                // `Text` is inserted as is, so tags in it such as links or bold become formatting
                // rather than literal characters.
                var html = $"<p style=\"font-size:{senderLabel.FontSize}px;color:rgb({r},{g},{b});font-family:{senderLabel.FontFamily};vertical-align:{valign};text-align:{halign};height: 100%; overflow: hidden\">{senderLabel.Text}</p>";
                
                // API 24 and later require the flags overload, where `ModeLegacy` gives the older
                // parsing, and earlier versions use the single-argument overload.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    Control.SetText(Html.FromHtml(html, FromHtmlOptions.ModeLegacy), TextView.BufferType.Spannable);
                }
                else
                {
                    Control.SetText(Html.FromHtml(html), TextView.BufferType.Spannable);
                }

                // A `MaxLines` of zero or less leaves the native line limit unchanged.
                if (senderLabel.MaxLines > 0)
                {
                    Control.SetMaxLines(senderLabel.MaxLines);
                }
                
                // Makes URL spans produced by `FromHtml` respond to taps.
                Control.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
            }
        }
        /// <summary>
        /// Shows one user's live stream inside a rounded card, with the user's picture behind the
        /// video surface.
        /// </summary>
        public class UserStreamViewRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<UserStreamView, FrameLayout>
        {

            TextureView textureView;

            /// <summary>
            /// The writer end goes to `WatchAsFlv` and the reader end to a `Delegate`. Each `Stop`
            /// replaces both pipes.
            /// </summary>
            private System.IO.Pipelines.Pipe videoPipe = new System.IO.Pipelines.Pipe();


            private System.IO.Pipelines.Pipe audioPipe = new System.IO.Pipelines.Pipe();

            /// <summary>
            /// The audio player only ever receives audio-only FLV, and the video player only
            /// video-only FLV.
            /// </summary>
            private readonly FlvPlayer audioFlvPlayer = new FlvPlayer();
            private readonly FlvPlayer videoFlvPlayer = new FlvPlayer();


            WeldaFen.UserStream userStream;

            /// <summary>
            /// Subscriptions returned by `WatchAsFlv`, which `Stop` disposes. When both are null,
            /// nothing is streaming.
            /// </summary>
            System.IDisposable streamAudioAsFlv;
            System.IDisposable streamVideoAsFlv;

            /// <summary>
            /// Read by `Delegate`, so that after disposal the players get a null context, null
            /// surface, zero size and end-of-data from `Read`.
            /// </summary>
            bool _disposed = false; 

            protected override void Dispose(bool disposing)
            {
                _disposed = true;
                
                base.Dispose(disposing);
            }
            public UserStreamViewRenderer(Android.Content.Context context) : base(context)
            {
                
            }

            /// <summary>
            /// Removing any child view stops streaming.
            /// </summary>
            public override void OnViewRemoved(Android.Views.View child)
            {
                base.OnViewRemoved(child);
               
                Stop();
            }

            /// <summary>
            /// Converts dp to pixels with the display density. For example, 6 dp at density 2 gives
            /// 12 px.
            /// </summary>
            private float GetDPSize(float dp)
            {
               return TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, this.Context.Resources.DisplayMetrics);
            }


            /// <summary>
            /// The native tree is built only once. The picture is added before the texture view so
            /// the video draws on top of it. The handlers then move from the old element and its
            /// user to the new ones, with `Stop` before and `Start` after so no stream keeps
            /// writing for a replaced element.
            /// </summary>
            protected override void OnElementChanged(ElementChangedEventArgs<UserStreamView> e)
            {
                base.OnElementChanged(e);
                if (this.Control == null)
                {
                    var mainView = new Android.Support.V7.Widget.CardView(this.Context) { Radius = GetDPSize(6), LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent) };
                    Android.Support.V4.View.ViewCompat.SetElevation(mainView, GetDPSize(4));
                    textureView = new Android.Views.TextureView(this.Context) { LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent) };

                    this.AddUserImage(mainView);
                    mainView.AddView(textureView);

                    this.SetNativeControl(mainView);
                    textureView.SurfaceTextureAvailable += TextureView_SurfaceTextureAvailable;
                   
                }

                this.Stop();

 

                if (e.OldElement != null)
                {
                    e.OldElement.PropertyChanging -= this.Model_PropertyChanging;
                    e.OldElement.PropertyChanged -= this.Model_PropertyChanged;

                    if (e.OldElement.User != null)
                    {
                        e.OldElement.User.PropertyChanging -= this.User_PropertyChanging;
                        e.OldElement.User.PropertyChanged -= this.User_PropertyChanged;
                    }
                }

                if (e.NewElement != null)
                {
                    e.NewElement.PropertyChanging += this.Model_PropertyChanging;
                    e.NewElement.PropertyChanged += this.Model_PropertyChanged;

                    if (e.NewElement.User != null)
                    {
                        e.NewElement.User.PropertyChanging += this.User_PropertyChanging;
                        e.NewElement.User.PropertyChanged += this.User_PropertyChanged;
                    }
                }

                this.Start();
            }

            /// <summary>
            /// The players get delegates only once the surface exists. The handler then
            /// unsubscribes itself, so this happens once, and afterwards `Stop` rebuilds the
            /// delegates.
            /// </summary>
            private void TextureView_SurfaceTextureAvailable(object sender, TextureView.SurfaceTextureAvailableEventArgs e)
            {
                audioFlvPlayer.Delegate = new Delegate(this, audioPipe.Reader);
                videoFlvPlayer.Delegate = new Delegate(this, videoPipe.Reader);
                textureView.SurfaceTextureAvailable -= TextureView_SurfaceTextureAvailable;
                textureView.LayoutChange += Surface_LayoutChange;
            }

            /// <summary>
            /// Runs on the UI thread through `Post`, logs the new width and keeps the screen on
            /// while the video view is laid out.
            /// </summary>
            private void Surface_LayoutChange(object sender, Android.Views.View.LayoutChangeEventArgs e)
            {
                this.Post(() =>
                {
                    System.Console.WriteLine($"Webcam width: {textureView.Width }");
                    this.textureView.KeepScreenOn = true;
                });
            }

            /// <summary>
            /// The picture loads asynchronously after the image view is placed. Any failure, such
            /// as a null `User`, `Info` not being a `WeldaFen.User`, or a failed download, is
            /// swallowed and leaves the image empty.
            /// </summary>
            async void AddUserImage(ViewGroup mainView)
            {
                ImageView imageView = new ImageView(mainView.Context) { LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent) };
                imageView.SetScaleType(ImageView.ScaleType.CenterCrop);


                mainView.AddView(imageView);

                try
                {
                    var openPicture = await App.Current.JE.GetUserPictureAsync((this.Element.User.Info as WeldaFen.User).SiteId);
                    var source = ImageSource.FromStream(openPicture);
                    // Uses the handler Forms registered for this image source type to decode the
                    // stream into an Android bitmap.
                    var handler = Xamarin.Forms.Internals.Registrar.Registered.GetHandlerForObject<IImageSourceHandler>(source);
                    var bitmap = await handler.LoadImageAsync(source, mainView.Context);
                    imageView.SetImageBitmap(bitmap);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Paired with `Model_PropertyChanged`: handlers leave the old user and streaming stops
            /// before `User` is replaced, then the new user is subscribed and started. Handlers
            /// therefore stay on only the current user.
            /// </summary>
            void Model_PropertyChanging(object sender, PropertyChangingEventArgs e)
            {
                if (e.PropertyName == "User" && this.Element.User != null)
                {
                    this.Element.User.PropertyChanging -= this.User_PropertyChanging;
                    this.Element.User.PropertyChanged -= this.User_PropertyChanged;
                    this.Stop();
                }
            }

            void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "User")
                {
                    if (this.Element.User != null)
                    {
                        this.Element.User.PropertyChanging += this.User_PropertyChanging;
                        this.Element.User.PropertyChanged += this.User_PropertyChanged;
                        this.Start();

                    }
                    // Only `User` and `Volume` are handled here, and volume goes only to the audio
                    // player.
                    return;
                }
                else if (e.PropertyName == "Volume")
                {
                    audioFlvPlayer.SetVolume(this.Element.Volume);
                }
            }

            /// <summary>
            /// A stream change is handled as `Stop` here followed by `Start` in
            /// `User_PropertyChanged`.
            /// </summary>
            void User_PropertyChanging(object sender, System.ComponentModel.PropertyChangingEventArgs e)
            {
                if (e.PropertyName == "Stream")
                    this.Stop();
            }

            void User_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Stream")
                    this.Start();
            }

            /// <summary>
            /// Returns early when nothing is running, so repeated calls neither complete nor
            /// replace the pipes again.
            /// </summary>
            void Stop()
            {
                if (this.streamVideoAsFlv == null && streamAudioAsFlv == null)
                    return;

                this.streamVideoAsFlv?.Dispose();
                this.streamVideoAsFlv = null;

                this.streamAudioAsFlv?.Dispose();
                this.streamAudioAsFlv = null;

                this.userStream = null;

                // Completing the writers makes the delegates' reads end with -1, which ends
                // playback. Fresh pipes take their place for a later Start, and players that
                // already have a delegate get one over the new pipe.
                this.videoPipe.Writer.Complete();

                audioPipe.Writer.Complete();

                this.videoPipe = new System.IO.Pipelines.Pipe();
                audioPipe = new System.IO.Pipelines.Pipe();
                // If the surface is not available yet, no delegate exists.
                // `TextureView_SurfaceTextureAvailable` will later create them over the new pipes.
                if (videoFlvPlayer.Delegate != null)
                {
                    audioFlvPlayer.Delegate = new Delegate(this, audioPipe.Reader);
                    videoFlvPlayer.Delegate = new Delegate(this, videoPipe.Reader);
                }
            }

            /// <summary>
            /// Needs an element, a user and a stream, and does nothing while the element reports
            /// `Closing`. The stream is kept in `userStream` until `Stop` clears it.
            /// </summary>
            void Start()
            {
                if (this.Element?.User?.Stream == null)
                {
                    return;
                }

                if (this.Element.Closing)
                {
                    return;
                }

                this.userStream = this.Element.User.Stream;
             
                // Each call writes one track of the same stream into its own pipe, so each player
                // reads a single track.
                this.streamAudioAsFlv = this.userStream.Net.WatchAsFlv(this.audioPipe.Writer, audio: true, video: false);
                this.streamVideoAsFlv = this.userStream.Net.WatchAsFlv(this.videoPipe.Writer, audio: false, video: true);
                this.videoFlvPlayer.Play();

                audioFlvPlayer.Play();
            }

            /// <summary>
            /// Adapter through which `FlvPlayer` gets its context, surface, size and data. Each
            /// instance reads from one pipe reader.
            /// </summary>
            class Delegate : Java.Lang.Object, FlvPlayer.IDelegate
            {
                readonly UserStreamViewRenderer view;

                private readonly System.IO.Pipelines.PipeReader pipe;

                public Delegate(UserStreamViewRenderer view, System.IO.Pipelines.PipeReader pipe)
                {
                    this.pipe = pipe;
                    this.view = view;
                }

                /// <summary>
                /// Every property returns null or zero once the renderer is disposed.
                /// </summary>
                Context FlvPlayer.IDelegate.PlayerContext => this.view._disposed ? null:this.view.Context;

                TextureView FlvPlayer.IDelegate.TextureView => this.view._disposed ? null:this.view.textureView;

                int FlvPlayer.IDelegate.PlayerWidth => this.view._disposed ? 0:this.view.Width;

                int FlvPlayer.IDelegate.PlayerHeight => this.view._disposed ? 0:this.view.Height;

                /// <summary>
                /// Blocks the calling thread, polling every 10 ms until data is available. It
                /// returns the number of bytes copied, or -1 at the end. For example, with a
                /// 4096-byte buffer and 10000 bytes waiting, it copies 4096 and leaves 5904 for the
                /// next call. With 100 bytes waiting, it returns 100.
                /// </summary>
                int FlvPlayer.IDelegate.Read(byte[] buffer)
                {
                    
                    // The reader is completed and the end is reported once the view is disposed or
                    // its element has no user.
                    if (this.view._disposed || this.view.Element.User == null)
                    {
                        this.pipe.Complete();
                        return -1;
                    }

                    System.IO.Pipelines.ReadResult readResult;
                    while (!pipe.TryRead(out readResult))
                    {
                        System.Threading.Thread.Sleep(10);                   
                    }

                 
                    // A completed pipe still hands out the bytes left in it before it ends.
                    if (readResult.IsCanceled || readResult.IsCompleted && readResult.Buffer.IsEmpty)
                    {
                        // Completing the reader here ends this delegate's use of the pipe, and the
                        // -1 tells the player the data has ended.
                        this.pipe.Complete();
                        return -1;
                    }

                    var bufferCount = System.Math.Min(buffer.Length, readResult.Buffer.Length);
                    var inBuffer = readResult.Buffer.Slice(0, bufferCount);
                    inBuffer.CopyTo(buffer.AsSpan());

                    // Marks only the copied bytes as consumed and examined, which must happen
                    // before the next `TryRead`. The rest of the data stays for later reads.
                    this.pipe.AdvanceTo(inBuffer.End);

                    return (int)bufferCount;
                }
            }
        }
    }



    /// <summary>
    /// The `IChatDelegate` service registered by the assembly attribute. `MainActivity` calls
    /// `Init` on it before the app is created.
    /// </summary>
    public class Device : WeldaFen.IChatDelegate
    {
        public string Platform => "AlbeNor [Android]";

        /// <summary>
        /// Reads the installed package's version name from the package manager on every access.
        /// </summary>
        public string Version => Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionName;

        public bool SupportsEmoji => true;

        public int NumberOfCameras { get; private set; }

        public int NumberOfMicrophones { get; private set; }

        /// <summary>
        /// On API 21 and later, cameras are counted from the `Camera2` id list, and before that
        /// from the legacy camera API. On API 23 and later, microphones are the number of audio
        /// input devices listed, which can include external ones; before that, the count is taken
        /// as 1.
        /// </summary>
        public void Init(Context context)
        {
            
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {

                using (var manager = (CameraManager)context.GetSystemService(global::Android.Content.Context.CameraService))
                {
                    this.NumberOfCameras = manager.GetCameraIdList().Length;
                }
            }
            else
            {
                this.NumberOfCameras = Android.Hardware.Camera.NumberOfCameras;
            }

            using (var manager = (AudioManager)context.GetSystemService(global::Android.Content.Context.AudioService))
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    this.NumberOfMicrophones = manager.GetDevices(GetDevicesTargets.Inputs).Length;
                }
                else
                {
                    this.NumberOfMicrophones = 1;
                }
            }
        }

        /// <summary>
        /// Forwards to the running `App`, passing the cancellation token through.
        /// </summary>
        public Task UpdateUserInfoAsync(Settings settings, System.Threading.CancellationToken cancellation)
        {
            return App.Current.UpdateUserInfoAsync(settings, cancellation);
        }
    }
}
