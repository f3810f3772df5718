/*
 * Lists the history data files held by the storage helper and lets the user download new history
 * from a connected device, upload a saved file with its metadata, share its download link, and
 * delete one file or all of them. RefreshFileList is the common step: it reads the metadata list,
 * can put an in-progress entry at the top, and swaps the adapter on the UI thread. A download goes
 * from the input dialog through storing the form data, a temporary "downloading" row and a
 * disabled button to the comm call, then a reload and re-enabled button. An upload marks the
 * metadata as uploaded with its link and saves it again, which changes the options its popup menu
 * offers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.View.Menu;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MIVOTO.FileVaultResult;
using MIVOTO.Mobile.Comm;
using MIVOTO.Mobile.Comm.Data;
using FendeVan.Adapters;
using FendeVan.Communication;
using String = System.String;

namespace FendeVan.Fragments
{
    public class HistoryDataFragment : Android.Support.V4.App.Fragment
    {
        private string TAG = "HistoryDataFragment";
        private readonly Comm _comm;
        private readonly IStorageHelper _storageHelper;

        private Button _downloadHistoryButton;
        private Button _deleteAllButton;

        private SwipeRefreshLayout _swipeRefreshLayout;
        private FloatingActionButton _fab;

        private RecyclerView _recyclerView;
        private bool _clickedYes;

        private EmptyAdapter _myEmptyAdapter;
        private HistoryDataAdapter _historyDataAdapter;
        /// <summary>
        /// Kept so the download flow can build its error dialog from the view's context.
        /// </summary>
        private View _view;

        public HistoryDataFragment(Comm commObj, IStorageHelper storageHelper)
        {
            _comm = commObj;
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

                _view = inflater.Inflate(Resource.Layout.fragment_history_file_list, container, false);

                _recyclerView = _view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
                LinearLayoutManager linearLayoutManager = new LinearLayoutManager(_view.Context);
                _recyclerView.SetLayoutManager(linearLayoutManager);
                DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(_recyclerView.Context, linearLayoutManager.Orientation);
                _recyclerView.AddItemDecoration(dividerItemDecoration);

                _downloadHistoryButton = _view.FindViewById<Button>(Resource.Id.downloadHistory);
                _downloadHistoryButton.Click += DownloadHistoryButtonClick;

                _deleteAllButton = _view.FindViewById<Button>(Resource.Id.deleteAllHistory);
                _deleteAllButton.Click += DeleteAllButtonClick;
                
                _myEmptyAdapter = new EmptyAdapter("No History Data.");

                _swipeRefreshLayout = _view.FindViewById<SwipeRefreshLayout>(Resource.Id.main_content);
                _swipeRefreshLayout.Refresh += async delegate { await SwipeRefresh(); };

                _historyDataAdapter = new HistoryDataAdapter(new List<HistoryDataMeta>());
                _historyDataAdapter.ItemClick += Adapter_ItemClick;
                _historyDataAdapter.MoreOptionsClick += _historyDataAdapter_MoreOptionsClick;

                // Evaluated once when the view is created, from the connection state at that
                // moment.
                _downloadHistoryButton.Visibility = _comm.IsConnected ? ViewStates.Visible : ViewStates.Gone;

                return _view;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex.ToString());
                throw;
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            // Runs the first load off the UI thread, so ManualRefresh and RefreshFileList post
            // every view change back with RunOnUiThread.
            Task.Run(ManualRefresh);
        }

        private async Task ManualRefresh()
        {
            Activity.RunOnUiThread((() =>
            {
                _swipeRefreshLayout.Refreshing = true;
            }));
            await RefreshFileList(_recyclerView);
            Activity.RunOnUiThread((() =>
            {
                _swipeRefreshLayout.Refreshing = false;
            }));
        }

        /// <summary>
        /// Used from event handlers that already run on the UI thread, so the spinner is reset
        /// directly here, unlike ManualRefresh.
        /// </summary>
        private async Task SwipeRefresh()
        {
            await RefreshFileList(_recyclerView);
            _swipeRefreshLayout.Refreshing = false;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            Log.Debug(TAG, "OnDestroyView");
        }

        private async void DeleteAllButtonClick(object sender, EventArgs e)
        {
            YesNoDialog dialog = new YesNoDialog("Yes", "No", "Delete all saved History Data Files?");
            if (await dialog.ShowAsync(FragmentManager))
            {
                _storageHelper.DeleteAllHistoryFiles();
                await SwipeRefresh();
            }
        }

        /// <summary>
        /// A non-null newDownload is put at index 0 so an unsaved, in-progress entry shows above
        /// the stored files; the list is then never empty and the empty adapter is not chosen.
        /// </summary>
        private async Task RefreshFileList(RecyclerView recyclerView, HistoryDataMeta newDownload = null)
        {
            List<HistoryDataMeta> metaDataList = _storageHelper.GetHistoryMetadataFiles();
            if(newDownload != null)
                metaDataList.Insert(0, newDownload);

            if (metaDataList.Any())
            {
                _historyDataAdapter.Items = metaDataList;
                Activity.RunOnUiThread(() =>
                {
                    recyclerView.SetAdapter(_historyDataAdapter);
                });

            }
            else
            {
                Activity.RunOnUiThread(() =>
                {
                    recyclerView.SetAdapter(_myEmptyAdapter);
                });
            }
        }

        private async void _historyDataAdapter_MoreOptionsClick(object sender, MyRecyclerViewAdapterClickEventArgs e)
        {
            // The sender is the history adapter, and the position indexes its current Items.
            var adapter = ((HistoryDataAdapter)sender);
            var metaItem = adapter.Items[e.Position];
            Android.Support.V7.Widget.PopupMenu popupMenu = new Android.Support.V7.Widget.PopupMenu(Activity, e.MoreButtonRef);
            // Share sends UrlForDownload as plain text through the system chooser; upload and
            // delete are awaited inside the menu handler.
            popupMenu.MenuItemClick += async (object o, Android.Support.V7.Widget.PopupMenu.MenuItemClickEventArgs args) =>
            {
                switch (args.Item.ItemId)
                {
                    case Resource.Id.action_share:
                        ShareCompat.IntentBuilder
                            .From(Activity)
                            .SetType("text/plain")
                            .SetChooserTitle("Share History Download")
                            .SetText(metaItem.UrlForDownload)
                            .StartChooser();
                        break;
                    case Resource.Id.action_upload:
                        await UploadHistory(metaItem);
                        break;
                    case Resource.Id.action_delete:
                        await DeleteHistory(metaItem);
                        break;
                }

                return;
            };

            popupMenu.Inflate(Resource.Menu.history_file_popup_menu);
            var menu = popupMenu.Menu;
            // Only an uploaded item has a download link, so uploaded items offer Share and hide
            // Upload, and the rest offer Upload and hide Share.
            if (metaItem.IsUploaded)
            {
                menu.FindItem(Resource.Id.action_upload)
                    .SetVisible(false);
            }
            else
            {
                menu.FindItem(Resource.Id.action_share)
                    .SetVisible(false);
            }

            // The helper is built over the inflated menu with icons forced visible and anchored at
            // the row's more button.
            MenuPopupHelper popupHelper = new MenuPopupHelper(Activity, (MenuBuilder)menu, e.MoreButtonRef);
            popupHelper.SetForceShowIcon(true);
            popupHelper.Show();
        }
        private async void Adapter_ItemClick(object sender, MyRecyclerViewAdapterClickEventArgs e)
        {
            var item = ((HistoryDataAdapter)sender).Items[e.Position];
            

        }

        private async Task DeleteHistory(HistoryDataMeta metaItem)
        {
            // The prompt names the vehicle id that was entered in the dialog when the file was
            // downloaded.
            YesNoDialog dialog = new YesNoDialog("Yes", "No", $"Delete History Data for {metaItem.DialogInfo.VehicleId}?");
            if (await dialog.ShowAsync(FragmentManager))
            {
                _storageHelper.DeleteHistoryFile(metaItem);
                await SwipeRefresh();
            }
        }

        private async Task UploadHistory(HistoryDataMeta metaItem)
        {
            Progress.Instance.SetProgress("Uploading Data to MIVOTO", Activity);
            // The base URL comes from the "pref_fileVaultUrl" preference, with a built-in default
            // when it is not set.
            var fileVaultBaseUrl = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Activity).GetString("pref_fileVaultUrl", "https://files.example/AdvFileVault/api/Uploads/");
            var loggerWrapper = new AndroidLoggerWrapper<UploadHelper>();
            // Two parts go in one upload: the data file tagged "file" and its metadata file tagged
            // "metadatafile", each sent under its own file name from its path.
            UploadData[] uploadDatas = new UploadData[]
            {
                new UploadData()
                {
                    FileName = System.IO.Path.GetFileName(metaItem.DataFilePath),
                    FileStream = File.OpenRead(metaItem.DataFilePath),
                    FileTag = "file"
                },
                new UploadData()
                {
                    FileName =  System.IO.Path.GetFileName(metaItem.MetaPath),
                    FileStream = File.OpenRead(metaItem.MetaPath),
                    FileTag = "metadatafile"
                },
            };

            FileVaultResult result = await new UploadHelper(fileVaultBaseUrl, loggerWrapper).UploadFiles(uploadDatas);

            // The progress display is dismissed before the result is checked, so it closes on
            // success and on failure.
            Progress.Instance.DismissProgress(Activity);
            if (result.IsSuccessful)
            {
                Toast.MakeText(Activity, "Upload complete.", ToastLength.Short).Show();

                // The updated metadata is written back to its own MetaPath, so the next reload
                // reads it as uploaded and its menu then offers Share with this link.
                metaItem.IsUploaded = true;
                metaItem.UrlForDownload = result.DownloadLink;

                //save updated metaItem
                _storageHelper.SaveHistoryToInternalStorage<HistoryDataMeta>(metaItem,metaItem.MetaPath, true);
                await SwipeRefresh();
            }
            else
            {
                Toast.MakeText(Activity, "Upload Failed.", ToastLength.Long).Show();
            }
        }

        private async void DownloadHistoryButtonClick(object sender, EventArgs e)
        {
            var fragManager = Activity.SupportFragmentManager;
            HistoryDataDownloadDialog dialog = new HistoryDataDownloadDialog(_storageHelper);
            var returnData = await dialog.ShowAsync(fragManager);
            // The keyboard is hidden whether or not the dialog was confirmed.
            HideKeyboard();
            if (returnData.IsOk)
            {
                // The entered form values are handed to the storage helper before the download
                // starts.
                _storageHelper.SetHistoryDataFormData(returnData);
                HistoryDataLocalInfo localInfo = GetLocalInfoForHistory();

                // Shows a temporary row for the running download and disables the button so a
                // second download cannot be started meanwhile.
                SetDownloadingVisibility(data: returnData, localInfo: localInfo);
                StringBuilder sb = new StringBuilder();
                // Each progress message is appended as one line to the builder.
                IProgress<string> progress = new Progress<string>(p =>
                {
                    sb.AppendLine(p);
                });

                // On failure the error text is shown in a non-cancelable alert whose OK button
                // only closes it.
                var historyRepsonse = await _comm.TryDownloadHistoryData(returnData, localInfo, progress);
                if (!historyRepsonse.IsOk)
                {
                    Android.Support.V7.App.AlertDialog dlg = new Android.Support.V7.App.AlertDialog.Builder(_view.Context).Create();
                    dlg.SetTitle("Error Getting History");
                    dlg.SetMessage(historyRepsonse.Error);
                    dlg.SetCancelable(false);
                    dlg.SetButton((int)DialogButtonType.Positive, "OK", delegate
                    {
                        return;
                    });
                    dlg.Show();
                }
            }

            // Reloading from storage replaces the temporary row with whatever files are saved now,
            // then the button is enabled again.
            await RefreshFileList(_recyclerView);
            SetAfterDownloadingVisibility();
        }

        private void SetDownloadingVisibility(HistoryDataDialogInfo data, HistoryDataLocalInfo localInfo)
        {
            // This entry is only passed to RefreshFileList and never saved, so the next reload
            // drops it unless storage has a matching file; CapturedOn is UTC in round-trip format.
            var metaData = new HistoryDataMeta()
            {
                CapturedOn = DateTime.Now.ToUniversalTime().ToString("O"),
                DialogInfo = data,
                LocalInfo = localInfo,
                IsDownloading = true
            };
            RefreshFileList(_recyclerView, metaData);

            //button
            _downloadHistoryButton.Enabled = false;
        }

        private void SetAfterDownloadingVisibility()
        {
            //the adapter has already been refreshed
            _downloadHistoryButton.Enabled = true;
        }

        private void HideKeyboard()
        {
            var inputMgr = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            inputMgr.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, HideSoftInputFlags.None);
        }

        private HistoryDataLocalInfo GetLocalInfoForHistory()
        {
            // The app's version name, read from the package manager for this package.
            var version = Activity.
                PackageManager.
                GetPackageInfo(Activity.
                    PackageName, 0).
                VersionName;
            var manufacturer = Android.OS.Build.Manufacturer;
            var model = Android.OS.Build.Model;
            var build = Android.OS.Build.Id;
            var fingerprint = Android.OS.Build.Fingerprint;
            var serial = Android.OS.Build.Serial;
            // Produces one line such as "<manufacturer> <model> build:<id> serial:<serial>
            // fingerprint:<fingerprint>" from the Build values above.
            var device = $"{manufacturer} {model} build:{build} serial:{serial} fingerprint:{fingerprint}";
            
            return new HistoryDataLocalInfo()
            {
                DeviceName = device,
                Location = "location",
                Version = version
            };
        }

        /// <summary>
        /// Shows a simple alert whose Ok button only closes it.
        /// </summary>
        private void ShowAlert(string title, string message)
        {
            Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(Activity);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetPositiveButton("Ok", (sender, args) => { });
            alert.Show();
        }
    }
}
