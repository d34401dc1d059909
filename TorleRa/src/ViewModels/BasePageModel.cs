using System.Threading.Tasks;
using WeldaFen;

namespace TorleRa.ViewModels
{
	/// <summary>
	/// Title, busy and ready state shared by the page models; the pages pass their appearing and
	/// disappearing on to it.
	/// </summary>
	public class BasePageModel : Observable
	{
		private string title;
		public string Title
		{
			get { return title; }
			set { SetProperty(ref title, value); }
		}

		private string fullTitle;
		public string FullTitle
		{
			get { return fullTitle; }
			set { SetProperty(ref fullTitle, value); }
		}

		private bool isBusy;
		public bool IsBusy
		{
			get { return isBusy; }
			set { SetProperty(ref isBusy, value); }
		}

		private bool isReady;
		/// <summary>
		/// False until the model has loaded once; pages show their content only when ready.
		/// </summary>
		public bool IsReady
		{
			get { return isReady; }
			private set { SetProperty(ref isReady, value); }
		}

		protected Task SetReadyAsync(bool ready)
		{
			IsReady = ready;
			return Task.CompletedTask;
		}

		public virtual void OnAppearing()
		{
		}

		public virtual void OnDisappearing()
		{
		}
	}
}
