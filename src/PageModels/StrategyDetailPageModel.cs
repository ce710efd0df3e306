/*
 * Backs the strategy detail screen. Init takes the Strategy passed in during navigation, copies
 * its title and mode line, and subscribes to messages that pop back to root, switch to
 * authentication, or swap in the API's refreshed strategy. Button visibility and the refuel label
 * are derived from the held strategy. The share command briefly turns on timestamp captions,
 * captures the screen, draws a banner on the capture with SkiaSharp, and passes the image with a
 * caption to the platform share service. PropertyHasChanged raises this class's own
 * PropertyChanged event so the bindings update.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using FreshMvvm;
using MelreRio.Models;
using MelreRio.Pages;
using MelreRio.Services;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelreRio.PageModels
{
    public class StrategyDetailPageModel : FreshBasePageModel, INotifyPropertyChanged
    {
		private Strategy strat;
		private bool isSharing;
		private string title="";
		private string what="";
		/// <summary>
		/// Starts one day in the past so the first share tap always passes the 5-second throttle.
		/// </summary>
		private DateTime lastShare = DateTime.Now.AddDays(-1);
        public override void Init(object initData)
        {
			base.Init(initData);

			// initData must be a Strategy; with anything else the as-cast gives null and the Title
			// access throws.
			title = (initData as Strategy).Title.ToUpper();
			what = (initData as Strategy).ModeLine;
			strat = (initData as Strategy);
			MessagingCenter.Subscribe<DalsariaAPI>(this, "LoginFailed", (sender) =>
			{
				CoreMethods.SwitchOutRootNavigation(nameof(AuthenticationContainer));
			});
			MessagingCenter.Subscribe<DalsariaAPI>(this, "DataError", (msgSender) =>
			{
				CoreMethods.PopToRoot();
			});
			MessagingCenter.Subscribe<DalsariaAPI>(this, "RefuelDone", (msgSender) =>
			{
				// Takes the API's current strategy so RefuelButtonString reflects the refuel; only
				// that property is announced again.
				strat = DalsariaAPI.Instance.currentStrategy;
				PropertyHasChanged("RefuelButtonString");
			});
			MessagingCenter.Subscribe<StrategyDetailPage>(this, "WantsBack", (msgSender) => {
				DalsariaAPI.Instance.forceRefresh = true;
				CoreMethods.PopToRoot();
			});

		}
		public string ScreenshotSuperTitleLeft
		{
			get
			{
				if (isSharing)
				{
					// Date and time use the current culture's short formats and are padded with
					// spaces.
					return "   "+DateTime.Now.ToString("d")+"   "+DateTime.Now.ToString("t");
				}
				else
				{
					return "";
				}
				
			}
		}


		public string ScreenshotSuperTitleRight
		{
			get
			{
				if (isSharing)
				{
					return "📶 dalsaria.io  ";
				}
				else
				{
					return "";
				}

			}
		}
		private bool _shareButtonEnabled = true;
		public Command OnShareButtonClicked
		{
			get
			{
				return new Command(async () =>
				{
					// Taps less than 5 seconds after the last accepted one are ignored; for
					// example, a tap 3 s later does nothing. lastShare is updated before the
					// capture, so a slow share still counts from when it started.
					TimeSpan delay = DateTime.Now - lastShare;
					if (delay.TotalSeconds >= 5)
					{
						lastShare = DateTime.Now;
						// isSharing stops a second share from starting while this one is still
						// awaiting capture or share.
						if (isSharing == false)
						{
							isSharing = true;
							// The captions show only while sharing, so the screenshot carries them.
							PropertyHasChanged("ScreenshotSuperTitleLeft");
							PropertyHasChanged("ScreenshotSuperTitleRight");
							try
							{
							// The flag is cleared for 4 seconds and then restored on a
							// continuation. No change notification is raised for
							// ShareButtonEnabled at either point.
							_shareButtonEnabled = false;
							Task.Delay(new TimeSpan(0, 0, 4)).ContinueWith((o) =>
							{
								_shareButtonEnabled = true;
							});
							IScreenshot screenshot = DependencyService.Get<IScreenshot>();
							byte[] imageData = await screenshot.CaptureAsync();

							MemoryStream stream = new MemoryStream(imageData);

							SKBitmap bitmap = SKBitmap.Decode(stream);
							// Banner text size and position in pixels are 24 at (20,30) by default
							// and 18 at (10,20) on iOS.
							var superTitleSizeF = 24F;

							int x = 20;
							int y = 30;
							if (Device.RuntimePlatform == "iOS")
							{
								superTitleSizeF = 18F;
								x = 10;
								y = 20;
							}
							var canvas = new SKCanvas(bitmap);
							var typeface = SKTypeface.FromFamilyName("Arial", SKTypefaceStyle.Normal);
							var paint = new SKPaint()
							{
								Typeface = typeface,
								TextSize = superTitleSizeF,
								IsAntialias = true,
								Color = new SKColor(255, 255, 255)
							};
							// The canvas draws into the decoded bitmap, so the banner becomes part
							// of the captured image.
							canvas.DrawText("DALSARIA.IO : don't trade your life away", x, y, paint);
							canvas.Flush();
							// The image wraps the bitmap's pixels, and Encode with no arguments
							// produces PNG data.
							SKImage image = SKImage.FromPixels(bitmap.PeekPixels());
							SKData data = image.Encode();

							var finalstream = data.AsStream();
							
							// The delegate returns the same stream instance every time it is
							// invoked.
							ImageSource source = ImageSource.FromStream(() =>
							{
								return finalstream;
							});

							var texts = new[]
							{
							"Who you gonna call?!",
							"Check out my results!",
							"Take a look at my dalsaria.io strategy results!",
							"Amazing results, isn't it?",
							"And this is the work!",
							"And... Voilà!"
							};

							// Picks one of the six captions at random and appends the account's
							// referral link to it.
							var sampleTextIndex = new Random().Next(texts.Length);
							var sampleText = texts[sampleTextIndex];
							sampleText += "\nSign up with my ref link and get 30% off fees for a limited time: " +
							              DalsariaAPI.Instance.acc.RefLink;

							// Accounts whose email ends in @dalsaria.io share the image with empty
							// text, so no caption or referral link is sent.
							if (DalsariaAPI.Instance.acc.email.EndsWith("@dalsaria.io"))
							{
								sampleText = "";
							}
							await screenshot.Share("Dalsaria.io", sampleText, source);
							canvas.Dispose();
							paint.Dispose();
							typeface.Dispose();
							bitmap.Dispose();
							image.Dispose();
							data.Dispose();
							stream.Dispose();
							}
							finally
							{
								// A failed capture or share must not block later taps.
								isSharing = false;
								PropertyHasChanged("ScreenshotSuperTitleLeft");
								PropertyHasChanged("ScreenshotSuperTitleRight");
							}
						}
					}
				});
			}
		}


		public event PropertyChangedEventHandler PropertyChanged;

        public string Title
		{
            get { return title; }
            set
			{
				title = value;
			}
        }

		public string What
		{
			get { return what; }
			set
			{
				what = value;
			}
		}

		public bool ShareButtonEnabled
		{
			get { return _shareButtonEnabled; }
			set
			{
				_shareButtonEnabled = value;
			}
		}
		/// <summary>
		/// Stop shows when KRLs is above zero; refuel also requires a Status other than "error".
		/// </summary>
		public bool IsStopVisible
		{
			get
			{
				return strat.KRLs > 0;
			}
		}
		public bool IsRefuelVisible
		{
			get
			{
				return ((strat.KRLs > 0) && (strat.Status != "error"));
			}
		}
		public string RefuelButtonString
		{
			get
			{
				return " " + strat.KRLString + " ";
			}
		}
		public Xamarin.Forms.Color RefuelColor
		{
			get
			{
				return Xamarin.Forms.Color.FromHex("#3e6080");
			}
		}
		/// <summary>
		/// Raises this class's PropertyChanged with the given name; when nothing has subscribed,
		/// the null-conditional call does nothing.
		/// </summary>
		public void PropertyHasChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		public Command OnBackButtonClicked
		{
			get
			{
				return new Command(async () =>
				{
					CoreMethods.PopToRoot();
				});
			}
		}

	}
}
