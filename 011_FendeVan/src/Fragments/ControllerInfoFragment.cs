/*
 * Shows controller details as a short list plus a dashboard drawn with Skia. OnCreateView fills a
 * RecyclerView from GetInfoValues and subscribes OnPaintSurface to the canvas view, and OnDestroy
 * removes that subscription. On each paint, the stored dash id is used to look up a dashboard
 * through the storage helper, which is drawn if one is found.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Util;
using MIVOTO.Core.Data;
using MIVOTO.Mobile.Comm;
using FendeVan.Adapters;
using SkiaSharp.Views.Android;
using SkiaSharp;
using R = EMPocket2._0.Droid.Resource;

namespace FendeVan.Fragments
{
    public class ControllerInfoFragment : Android.Support.V4.App.Fragment
    {
        private string TAG = "ControllerInfoFragment";

        private TextView _textView;
        private ControllerInformationObject _cio;
        private SKCanvasView _skiaView;
        private int _dashId;
        private readonly IStorageHelper _storageHelper;

        public ControllerInfoFragment(ControllerInformationObject cio, int dashId, IStorageHelper storageHelper)
        {
            _cio = cio;
            _dashId = dashId;
            _storageHelper = storageHelper;
            Log.Debug(TAG, "Constructor");
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Log.Debug(TAG, "OnCreate");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                Log.Debug(TAG, "OnCreateView");
                var view = inflater.Inflate(R.Layout.layout_controlleinfo_recyclerview, container, false);
                var recyclerView = view.FindViewById<RecyclerView>(R.Id.controllerInfoRecyclerView);
                recyclerView.SetLayoutManager(new LinearLayoutManager(view.Context));
                // The row values are read from the info object here, once each time the view is
                // created.
                recyclerView.SetAdapter(new ControllerInfoRecyclerViewAdapter(GetInfoValues().ToArray()));

                _skiaView = view.FindViewById<SKCanvasView>(R.Id.controllerInfoImageView);
                _skiaView.PaintSurface += OnPaintSurface; //for live dashboard drawing
                return view;
            }
            catch (Exception e)
            {
                // Errors while building the view are logged with the tag and rethrown, so the
                // caller still sees the failure.
                Android.Util.Log.Error(TAG, e.Message);
                throw;
            }
        }

        public override void OnDestroy()
        {
            _skiaView.PaintSurface -= OnPaintSurface;
            base.OnDestroy();
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var density = this.Resources.DisplayMetrics.Density;
            // The dashboard is fetched on every paint, keyed by the dash id as text, so dash id 3
            // looks up "3". When no dashboard is stored, nothing is drawn.
            var dashboard = _storageHelper.GetDashboard(_dashId.ToString());
            dashboard?.DrawDashboard(density, e.Surface.Canvas, e.Info);
        }

        private List<ControllerInfoValue> GetInfoValues()
        {
            var info = new List<ControllerInfoValue>();
            // Three rows are added. The serial row shows the controller board serial number when
            // the first serial reads exactly "N/A".
            info.AddRange(new List<ControllerInfoValue>
            {
                new ControllerInfoValue("Serial Number", _cio.MIVOTOSerialNumber == "N/A" ? _cio.ControllerBoardSerialNumber : _cio.MIVOTOSerialNumber),
                new ControllerInfoValue("Software", $"{_cio.SSoftwarePartNumber}"),
                new ControllerInfoValue("CP Number", _cio.ServiceID),
            });
            return info;
        }
    }
}
