/*
 * Shows a full-screen, non-cancelable overlay with a spinning progress bar and optional text while
 * work runs. Show and Hide share a counter so that callers can overlap: only the first Show builds
 * the dialog, and only the Hide that brings the count back to zero dismisses it. Every Show
 * therefore needs a matching Hide.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using ZenlaTix.Droid.Services;
using ZenlaTix.Interfaces;
using Xamarin.Forms;
using ProgressBar = Android.Widget.ProgressBar;
using RelativeLayout = Android.Widget.RelativeLayout;

[assembly: Dependency(typeof(WaitService))]
namespace ZenlaTix.Droid.Services
{
    public class WaitService : IWaiting
    {
        Dialog dialog;
        ProgressBar progressBar;
        /// <summary>
        /// Counts Show calls not yet matched by Hide; Hide never lets it drop below zero.
        /// </summary>
        int opened = 0;

        public WaitService()
        {

        }
        #region IWaiting implementation
        public void Hide()
        {
            if (opened > 0)
                opened--;
            // For example, Show, Show, Hide leaves opened at 1 with the dialog still up. The next
            // Hide brings it to 0 and dismisses the dialog. The fields are then cleared so the
            // next Show builds a fresh dialog.
            if (opened == 0 && dialog != null && dialog.IsShowing)
            {
                dialog.Dismiss();
                dialog = null;
                progressBar = null;
            }
        }
        public void Show()
        {
            Show("");
        }
        public void Show(string msg)
        {
            opened++;
            // A nested call only increments the count. Its message is ignored, and the first
            // caller's text stays on screen.
            if (opened > 1)
                return;
            var context = global::Xamarin.Forms.Forms.Context;
            dialog = new Dialog(context);
            dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            // Neither the Back key nor a touch outside can close the dialog, so only Hide removes
            // the overlay.
            dialog.SetCancelable(false);
            dialog.SetCanceledOnTouchOutside(false);
            Window window = dialog.Window;
            // A full-screen transparent window keeps the page visible behind the spinner, while
            // the modal dialog stops touches from reaching it.
            window.SetLayout(WindowManagerLayoutParams.MatchParent, WindowManagerLayoutParams.MatchParent);
            window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
            RelativeLayout layout = new RelativeLayout(context);
            layout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            progressBar = new ProgressBar(context);
            progressBar.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            progressBar.Indeterminate = true;
            layout.AddView(progressBar);
            var textProgress = new TextView(context);
            textProgress.Text = msg ?? "";
            // No layout rules are set, so both views sit at the top-left of the layout. The left
            // padding moves the text away from the spinner.
            textProgress.SetPadding(50, 10, 0, 0);
            layout.AddView(textProgress);
            dialog.AddContentView(layout, layout.LayoutParameters);
            if (dialog != null && !dialog.IsShowing)
                dialog.Show();
        }
        #endregion
    }
}
