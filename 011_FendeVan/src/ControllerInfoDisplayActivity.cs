/*
 * An activity that only runs the base creation step and sets no layout, so it shows nothing of its
 * own.
 */
using Android.App;
using Android.OS;
using MIVOTO.RP1210;

namespace FendeVan
{
    [Activity(Label = "ControllerInfoDisplayActivity")]
    public class ControllerInfoDisplayActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
