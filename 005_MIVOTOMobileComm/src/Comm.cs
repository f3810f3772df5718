/*
 * Drives one adapter session through a fixed order. InitializeAndFindDevices closes any earlier
 * session, creates a new SystemComm, initializes it on a worker task with a 15-second limit, and
 * scans the J1939 bus for controllers. ConnectToDevice must come next: it targets one found
 * controller, reads its information and compatibility file, then sets IsConnected and reads the
 * layout ID and diagnostics. The read, clear and history methods return default results unless
 * IsConnected is true. Every failure path goes through CloseDisposeComm, so the shared _systemComm
 * may be null after any unsuccessful call.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using NLog;

using MIVOTO.Comm.J1939;
using MIVOTO.Core;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.Diagnostics;
using MIVOTO.Core.Data.MAP;
using MIVOTO.Data.History;
using MIVOTO.RP1210.API;

using MIVOTO.Mobile.Comm.Data;

namespace MIVOTO.Mobile.Comm {
	public class Comm {
		private const string TAG = "Comm";

		private Logger Log = LogManager.GetCurrentClassLogger();

		//Private Variables
		private MIVOTO.Core.Data.ControllerInformationObject _controllerInfo;
		/// <summary>
		/// The open session is replaced on each InitializeAndFindDevices call and set to null
		/// whenever CloseDisposeComm runs.
		/// </summary>
		private SystemComm _systemComm;
		/// <summary>
		/// One instance lasts for the object's lifetime; TryReadDiagnostics overwrites its members
		/// rather than replacing it, so references taken through Diagnostics see the newest data.
		/// </summary>
		private readonly DiagnosticCommInfo _diagnostics = new DiagnosticCommInfo();
		private readonly ICompatibilityFileHelper _compatHelper;
		private readonly IStorageHelper _storageHelper;

		//Public Variables
		public Snapshot Snapshot { get; private set; }
		public MIVOTO.Core.Data.ControllerInformationObject ControllerInfo => _controllerInfo;
		public DiagnosticCommInfo Diagnostics => _diagnostics;
		public bool IsConnected { get; private set; }
		/// <summary>
		/// Stays 0 until a connect succeeds; ConnectToDevice then stores -1 if the layout read
		/// fails.
		/// </summary>
		public int DashID { get; private set; } = 0;

		public Comm(ICompatibilityFileHelper compatHelper, IStorageHelper storageHelper) {
			_compatHelper = compatHelper;
			_storageHelper = storageHelper;
		}

		/// <summary>
		/// Null-conditional calls let this run after an earlier failure already released the
		/// session; clearing the field and IsConnected afterwards keeps later calls from reusing a
		/// disposed object.
		/// </summary>
		private void CloseDisposeComm() {
			_systemComm?.Close();
			_systemComm?.Dispose();
			_systemComm = null;
			IsConnected = false;
		}

		public async Task<ConnectStatus> InitializeAndFindDevices(IRP1210Net myClient, IProgress<string> progress) {
			//Setup Variables
			CloseDisposeComm();
			// The session is created outside the try, so an exception from its constructor reaches
			// the caller instead of becoming a ConnectStatus.
			_systemComm = new SystemComm(255, myClient, _compatHelper);
			var connectStatus = new ConnectStatus();

			try {
				progress.Report("Initializing Adapter...");

				// Initialization runs on its own task so the wait can be bounded at 15,000 ms; on
				// timeout the session is closed and an unplug/replug hint is returned.
				var task = new Task<MIVOTO.Core.InitStatus>(() => {
					return _systemComm.Initilize();
				});

				try {
					task.Start();
					await task.TimeoutAfter(TimeSpan.FromMilliseconds(15000));
				} catch(TimeoutException ex) {
					Log.Error(TAG, "Timeout while trying to Initilize.");
					connectStatus.IsOk = false;
					connectStatus.Ex = ex;
					connectStatus.ErrorText = "Cannot connect to Data Link Adapter.  Please try unplugging and re-plugging.";
					CloseDisposeComm();
					return connectStatus;
				}

				if(task.Result.IsOk) {
					Log.Info(TAG, "Finding MIVOTO Controllers...");
					progress.Report("Finding MIVOTO Controllers...");

					var findControllers = new FindControllersOnJ1939(_systemComm, _systemComm.ReceiveQueue);

					// One or more controllers counts as success; with none, the empty list is
					// still returned but IsOk is false.
					var dl = await Task.Run(() => findControllers.FindControllers(null));
					connectStatus.Controllers = dl.Controllers.ToList();

					if(dl.Count >= 1) {
						connectStatus.IsOk = true;
					} else {
						connectStatus.IsOk = false;
						connectStatus.ErrorText = "Could not find any MIVOTO controllers.  Check that controllers are connected to the CAN bus and power is enabled.";
					}

				} else {
					connectStatus.IsOk = false;
					connectStatus.ErrorText = "Connection error: " + task.Result.ErrorInfo;
				}

			} catch(Exception ex) {
				Log.Error(TAG, ex.ToString());
				connectStatus.IsOk = false;
				connectStatus.Ex = ex;
				connectStatus.ErrorText = "Error communication with Data Link Adapter.  Make sure adapter is plugged in and power is applied.";
				CloseDisposeComm();
			}

			// Every non-OK outcome, including a failed init status or zero controllers, closes the
			// session, so only a successful scan leaves _systemComm open for ConnectToDevice.
			if(!connectStatus.IsOk) {
				CloseDisposeComm();
			}

			return connectStatus;
		}

		public async Task<ConnectStatus> ConnectToDevice(MIVOTOComponentInformation cntrl, IProgress<string> progress) {
			var connectStatus = new ConnectStatus();
			try {
				//Now Connect to Device on the J1939 Bus
				if(cntrl != null) {
					// Later DataManager calls are addressed to this controller's bus address.
					_systemComm.SetTargetId((uint)cntrl.Address);
				} else {
					throw new Exception("Unable to find any MIVOTO devices.");
				}

				Log.Info(TAG, "Getting Controller Info...");

				progress.Report("Getting Controller Info...");
				var cntrlInfo = await Task.Run(() => _systemComm.GetControllerInfo());

				Log.Info(TAG, "Loading Information File...");

				progress.Report("Loading Information File...");
                cntrlInfo.CompatibilityFile = await Task.Run(() => _compatHelper.FindCompatibilityFile(cntrlInfo.CompatibilityNumber));

                _controllerInfo = _systemComm.ControllerInfo;

                // A missing compatibility file fails the connection, because the diagnostic reads
                // and clears take their sessions from its "D" section.
                if(_controllerInfo.CompatibilityFile == null) {
                    throw new Exception($"Information file for {cntrlInfo.CompatibilityNumber} not found");
                }

                // Set before the layout and diagnostic reads, because both return early when
                // IsConnected is false.
                IsConnected = true;

                Log.Info(TAG, "Read Layout ID...");
                DashID = await ReadDashIdAsync();

                Log.Info(TAG, "Read Diagnostics...");
				progress.Report("Read Diagnostics...");
				// A false result from the diagnostic read does not fail the connection; only an
				// exception does.
				await TryReadDiagnostics();

				connectStatus.IsOk = true;
			} catch(Exception ex) {
				Log.Error(TAG, ex.ToString());
				connectStatus.IsOk = false;
				connectStatus.Ex = ex;
				connectStatus.ErrorText = ex.Message;
				CloseDisposeComm();
			}
			return connectStatus;
		}

		/// <summary>
		/// Only wraps discovery so that an exception escaping it, such as one from creating the
		/// session, is logged before being rethrown.
		/// </summary>
		public async Task<ConnectStatus> ConnectToController(IRP1210Net myClient, IProgress<string> progress) {
			try {
				return await InitializeAndFindDevices(myClient, progress);
			} catch(Exception ex) {
				Log.Error(TAG, ex.ToString());
				throw;
			}
		}

		/// <summary>
		/// Flushes logs, then closes the session on a worker thread; returns false only if flushing
		/// or closing throws.
		/// </summary>
		public async Task<bool> TryDisconnectAsync() {
			try {
				LogManager.Flush();

				if(_systemComm != null) {
					await Task.Run(() => {
						CloseDisposeComm();
						return true;
					});
				}

				// Set here as well, since the close step is skipped when _systemComm is already
				// null.
				IsConnected = false;
				return true;
			} catch(Exception ex) {
				Log.Error(TAG, ex.ToString());
				return false;
			}

		}

		public async Task<HistoryDownloadResult> TryDownloadHistoryData(HistoryDataDialogInfo data, HistoryDataLocalInfo localInfo, IProgress<string> progress) {
			if(IsConnected) {
				return await DownloadHistoryAsync(data, localInfo, progress);
			}

			// When not connected, the result has IsOk false, an empty Path and a null Error.
			return new HistoryDownloadResult();
		}

		private Task<HistoryDownloadResult> DownloadHistoryAsync(HistoryDataDialogInfo data, HistoryDataLocalInfo localInfo, IProgress<string> progress) {
			return Task.Run(() => DownloadHistory(data, localInfo, progress));
		}

		private HistoryDownloadResult DownloadHistory(HistoryDataDialogInfo data, HistoryDataLocalInfo localInfo, IProgress<string> progress) {
			try {
				var histInterface = new TmcHistoryDataStrategy();

				// A new Snapshot is built for each download; the Snapshot property is not updated
				// by it.
				var snapshot = new Snapshot(_systemComm, histInterface, data.VehicleId, data.Site, localInfo.Version, "0", _compatHelper, localInfo.DeviceName, data.User, localInfo.Location, data.Notes);

				var snapData = snapshot.ExecuteSnapshot(progress);

				var path = _storageHelper.SaveHistoryToInternalStorage<SnapshotData>(snapData, snapshot.GetFileName(), false);

				var ci = CultureInfo.CreateSpecificCulture("en-US");

				// The saved data path is the base for the metadata file, which is stored beside it
				// with ".meta" appended.
				var histData = new HistoryDataMeta {
					DialogInfo = data, LocalInfo = localInfo, IsUploaded = false,
					DataFilePath = path, CapturedOn = DateTime.Parse(snapData.CoreData["UniversalTime"].Value, ci).ToString("o"),
					UrlForDownload = "", MetaPath = path + ".meta"
				};

				_storageHelper.SaveHistoryToInternalStorage<HistoryDataMeta>(histData, path + ".meta", true);

				return new HistoryDownloadResult(true, path);
			} catch(Exception ex) {
				Log.Error(TAG, ex.Message);
				return new HistoryDownloadResult { Error = ex.Message };
			}
		}

		/// <summary>
		/// Returns -1 when not connected or when the reply status is not DataOK; otherwise it
		/// returns the first four reply bytes as an Int32 in the platform byte order, e.g. 02 00 00
		/// 00 gives 2 on little-endian hardware.
		/// </summary>
		public async Task<int> ReadDashIdAsync() {
            int id = -1;
            if(!IsConnected) {
                return -1;
            }
            // id is set inside the worker and read only after the await completes.
            await Task.Run(() => {
                var mapSession = new MAPSession {
                    Command = MAPCommand.Read,
                    PointerExtSpace = 141,
                    PointerObject = 9,
                    IsSpacialAddress = true
                };

                var drsp = _systemComm.DataManager(mapSession);

                if(drsp.MivotoStatus == MIVOTOStatusType.DataOK) {
                    id = BitConverter.ToInt32(drsp.Data, 0);
                }

                return;
            });

            return id;
        }

		/// <summary>
		/// Returns false when not connected or when the reply is not DataOK, and in both cases the
		/// previous diagnostics stay in place.
		/// </summary>
		public async Task<bool> TryReadDiagnostics() {
			if(!IsConnected) {
				return false;
			}

			var status = false;

			await Task.Run(() => {
				var mapSession = MAPUtilities.GetReadSession(_controllerInfo.CompatibilityFile, "D");

				var drsp = _systemComm.DataManager(mapSession);

				if(drsp.MivotoStatus == MIVOTOStatusType.DataOK) {
					//Read Diagnostics
					var section = _controllerInfo.CompatibilityFile["D"];

					var diagData = new MIVOTOConvert(true).DecodeByteArray(drsp.Data, section);

					// A new collection replaces the previous one on each successful read.
					_diagnostics.DiagCollection = DiagnosticCollection.Parse(diagData, section);

					// Get hours only
					if (diagData.TryGetValue("D_Sw_Time_Hours", out MIVOTOConvertReturn resp)) {
						_diagnostics.Hours = TimeSpan.FromHours(resp.ValueAsNumber);
					}

					status = true;
				} else {
					status = false;
				}
			});

			return status;
		}

		/// <summary>
		/// Sends two writes in order with an empty payload and DataLength 8; only the second reply
		/// decides the result. Diagnostics keeps its old data until TryReadDiagnostics runs again.
		/// </summary>
		public async Task<bool> TryClearDiagnostics() {
			if(!IsConnected) {
				return false;
			}

			bool status = false;

			await Task.Run(() => {
				// dynamic lets PointerObject and DataLength be set on whatever type
				// GetWriteSession returns.
				dynamic session;

				session = MAPUtilities.GetWriteSession(_controllerInfo.CompatibilityFile, "D", new byte[0]);
				session.PointerObject = 65; //ClearHourMeterPointer
				session.DataLength = 8;
				_systemComm.DataManager(session);

				session = MAPUtilities.GetWriteSession(_controllerInfo.CompatibilityFile, "D", new byte[0]);
				session.PointerObject = 64; //ClearPointer
				session.DataLength = 8;
				var drsp = _systemComm.DataManager(session);

				status = drsp.MivotoStatus == MIVOTOStatusType.DataOK;
			});

			return status;
		}
	}
}
