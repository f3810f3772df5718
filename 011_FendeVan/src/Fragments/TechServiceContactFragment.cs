/*
 * Lists regional tech-service contacts in a RecyclerView, and each card offers call and e-mail
 * actions. Cards are filled on view creation from the stored region. They are filled again after a
 * granted permission result, when the region is first looked up through LocationHelper and the
 * list is rebuilt. The click handlers index into the same contact list the adapter was given, so
 * both must be kept in step.
 */
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using MIVOTO.Core;
using MIVOTO.Mobile.Comm;
using MIVOTO.Mobile.Location;
using MIVOTO.Mobile.Comm.Data;
using MIVOTO.Mobile.Comm.RP1210;
using Preference = Android.Preferences.PreferenceManager;
using System;
using Android.Preferences;
using NLog;
using FendeVan.Adapters;
using System.Threading.Tasks;
using Android.Locations;
using FendeVan.Communication;
using System.Linq;
using Android.Content.PM;

namespace FendeVan.Fragments
{
	public class TechServiceContactFragment : Android.Support.V4.App.Fragment
	{
		TextView _regionText;
		RecyclerView _techContactRecycleView;
		/// <summary>
		/// Region name from the location lookup; it stays null until a granted permission result
		/// runs GetState.
		/// </summary>
		string _state;
		Android.Views.View _view;
		System.Collections.Generic.List<TechServiceContact> _techServiceContacts;

		const string TAG = "TechServFrag";

        public TechServiceContactFragment()
		{
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
            Log.Debug(TAG, "OnCreate");
            base.OnCreate(savedInstanceState);
            Log.Debug(TAG, "OnCreateComplete");
		}

		/// <summary>
		/// Runs the async lookup on the thread pool and awaits it, so the calling thread is not
		/// blocked while the region is looked up.
		/// </summary>
		async Task GetState()
		{
            Log.Debug(TAG, "Before Location Helper");
			var loc = new LocationHelper(Activity, this);
			var task = Task.Run(() => { return loc.TryGetAdminAreaAsync(); });
			_state = await task;
            Log.Debug(TAG, $"After Location Helper: State={_state}");
		}

		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
            Log.Debug(TAG, "CreateView");
			_view = inflater.Inflate(Resource.Layout.tech_service_contact_fragment, container, false);

			_regionText = _view.FindViewById<TextView>(Resource.Id.textviewTechContactRegion);
			_techContactRecycleView = _view.FindViewById<RecyclerView>(Resource.Id.recyclerView1);

			FillOutCards();
			RequestPermissions(new[] { Android.Manifest.Permission.AccessCoarseLocation }, 0);

			return _view;
		}

		/// <summary>
		/// The first call creates the adapter, layout manager and click handlers. Later calls only
		/// swap the items and refresh, so the handlers are never attached twice.
		/// </summary>
		private void FillOutCards()
		{
			var adapter = (TechServiceContactAdapter)_techContactRecycleView.GetAdapter();

		
			// Held in a field because the click handlers look up contacts by adapter position in
			// this list.
			_techServiceContacts = LocationData.GetTechServiceCards(_state);
			_regionText.Text = _state;
			if (adapter == null)
			{
				adapter = new TechServiceContactAdapter(_techServiceContacts.ToArray());
				_techContactRecycleView.SetAdapter(adapter);
				_techContactRecycleView.SetLayoutManager(new LinearLayoutManager(_view.Context));
				adapter.CallButtonClick += Adapter_CallButtonClick;
				adapter.EmailButtonClick += Adapter_EmailButtonClick;
            }
			else
			{
				adapter.Items = _techServiceContacts.ToArray();
				adapter.NotifyDataSetChanged();
			}
		}

		private void Adapter_EmailButtonClick(object sender, TechServiceContactAdapterClickEventArgs e)
		{
			// An empty or null address shows a toast instead of opening a mail app.
			string emailAddress = _techServiceContacts[e.Position].EmailAddress;


			if (!string.IsNullOrEmpty(emailAddress))
			{
				var emailHelper = new EmailHelper(Activity);
				emailHelper.SendEmail(emailAddress, "Support Request", "");

			}
			else
			{
				Toast.MakeText(Activity, "No Email Address Found.", ToastLength.Short).Show();
			}
		}

		private void Adapter_CallButtonClick(object sender, TechServiceContactAdapterClickEventArgs e)
		{
			string phoneNumber = _techServiceContacts[e.Position].PhoneNumber;

			if (!string.IsNullOrEmpty(phoneNumber))
			{
				// ActionDial opens the dialer with the number filled in and leaves placing the
				// call to the user.
				var uri = Android.Net.Uri.Parse("tel:" + phoneNumber);
				var intent = new Intent(Intent.ActionDial, uri);
				StartActivity(intent);
			}
			else
			{
				Toast.MakeText(Activity, "No Phone Number Found.", ToastLength.Short).Show();
			}
		}

		public override void OnPause()
		{
			base.OnPause();
		}


		public void OnProviderDisabled(string provider)
		{
		}

		public void OnProviderEnabled(string provider)
		{
		}

		public void OnStatusChanged(string provider, Availability status, Bundle extras)
		{
		}

		/// <summary>
		/// Only the first result is checked. On a grant the region is fetched and the cards are
		/// rebuilt for it.
		/// </summary>
		public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
			{
				await GetState();
				FillOutCards();
			}

		}
	}
}
