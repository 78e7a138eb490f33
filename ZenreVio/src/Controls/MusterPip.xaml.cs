/*
 * Shows a small, draggable camera preview window that marks people present in the active roll call
 * by face or by barcode. OpenCamera tears down the previous capture, worker and token, then opens
 * the selected camera and starts three loops on the same capture. A BackgroundWorker paints a
 * frame about every 30 ms, and two tasks run face identification and barcode reading at 500 ms
 * intervals. Every read goes through ReadFrame under _captureLock, so disposing the capture on
 * unload or flip makes each loop get null and stop. The preview loop also closes the window when
 * the main window leaves the roll call views. Recent barcodes and external-face warnings are
 * suppressed for 10 seconds through MemoryCache.Default.
 */
using DAEIOBoard;
using ZenreVio.Classes;
using ZenreVio.Controls.Facial;
using ZenreVio.Services;
using ZenreVio.Services.Facial.Safr;
using ZenreVio.Services.Facial.Safr.Models;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ZenreVio.Controls
{
    public partial class MusterPip
    {
        #region Private Variables

        /// <summary>
        /// Read once when the window is created. A null setting means OpenCamera never starts the
        /// matching detection loop.
        /// </summary>
        private readonly IntegrationSetting _facialIntegration = DASettings.FacialRecognitionIntegration;
        private readonly BarcodeSetting _barcodeSetting = DASettings.BarcodeSetting;

        private SafrApi _faceRecApi;
        private CascadeClassifier _cascadeClassifier;
        private BarcodeReader _barcodeReader;
        /// <summary>
        /// Replaced on every OpenCamera call. The loops receive the instance that is current when
        /// they start, so this field only tracks the newest capture for disposal.
        /// </summary>
        private VideoCapture _videoCapture;
        // Held while a frame is grabbed and read and while the capture is disposed, so the preview,
        // face and barcode loops never use the capture at once or after it is disposed.
        private readonly object _captureLock = new object();
        private BackgroundWorker _bgWorkerCameraFeed;
        /// <summary>
        /// One source per opened camera. It is cancelled on unload and before each reopen, and
        /// MusterPeopleByFace checks the current one before writing.
        /// </summary>
        private CancellationTokenSource _cts;
        private int _camera;
        /// <summary>
        /// Decides in ReadFrame whether frames are mirrored, which affects the preview and the
        /// frames fed to both detectors.
        /// </summary>
        private bool _isRearCamera;
        /// <summary>
        /// One fixed temp path that the face loop reuses, overwritten by each frame before it is
        /// sent for identification.
        /// </summary>
        private readonly string _capturedImagePath = Path.Combine(Path.GetTempPath(), "swmusterpic.jpg");

        #endregion

        public MusterPip()
        {
            InitializeComponent();
            SetWindowProperties();
            _camera = DASettings.DefaultCamera;
            _isRearCamera = CameraHelper.DetectRearCamera(_camera);
            BtnFlipCamera.Visibility = DASettings.ShowCameraToggleInPip ? Visibility.Visible : Visibility.Hidden;
        }

        #region Event Handlers

        private void MusterPip_ContentRendered(object sender, EventArgs e)
        {
            // The camera opens only after the window has rendered. If opening fails, the window is
            // closed and the loader is still hidden.
            OpenCamera();
            Loader.Visibility = Visibility.Collapsed;
        }

        private void MusterPip_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow.UpdateCameraIcon(false);
                // Stop order: cancel the detection token and flag the preview worker first, then
                // dispose the capture under the lock so no loop is mid-read. Each loop then sees
                // IsDisposed and returns. Exceptions are ignored so that one failing step does not
                // stop the rest.
                _cts?.Cancel();
                _bgWorkerCameraFeed?.CancelAsync();
                lock (_captureLock)
                {
                    _videoCapture?.Dispose();
                }
                _cascadeClassifier?.Dispose();
            }
            catch
            {
            }
        }

        private void BtnCameraFlip_Click(object sender, RoutedEventArgs e)
        {
            var previousCamera = _camera;

            _camera = CameraHelper.GetNextCameraIndex(_camera);
            _isRearCamera = CameraHelper.DetectRearCamera(_camera);

            // When the helper returns the same index, for example with a single camera, nothing is
            // saved or reopened.
            if (_camera == previousCamera)
                return;
           
            // The new index becomes the default only when the setting asks to remember the last
            // used camera.
            if(DASettings.RememberLastUsed)
                DASettings.DefaultCamera = _camera;

            OpenCamera();
        }

        #endregion

        #region Private Methods

        private void BgWorkerCameraFeed_DoWork(object sender, DoWorkEventArgs e)
        {
            var sendingWorker = (BackgroundWorker)sender;
            // The loop keeps the capture it was started with, so a camera flip ends it.
            var videoCapture = (VideoCapture)e.Argument;

            while (!sendingWorker.CancellationPending)
            {
                // Checked on the UI thread before every frame, so the window closes soon after the
                // main window shows another screen.
                CloseIfUserMovedToOtherScreen();

                var frameMat = ReadFrame(videoCapture);
                if (frameMat == null)
                {
                    return;
                }

                using (frameMat)
                {
                    // Invoke waits for the UI thread to build the bitmap before the using block
                    // disposes the Mat.
                    Application.Current.Dispatcher.Invoke(() => { FrameImage.Source = frameMat.ToWriteableBitmap(); });
                }

                // The 30 ms pause caps the preview at about 33 frames a second, less the time
                // spent reading and drawing.
                Thread.Sleep(30);
            }
        }

        private void OpenCamera()
        {
            try
            {
                // Tears down the previous camera. On the first call the fields are null and are
                // skipped, and any exception is swallowed so a new capture still opens.
                _bgWorkerCameraFeed?.CancelAsync();
                lock (_captureLock)
                {
                    _videoCapture?.Dispose();
                }
                _cts?.Cancel();
                _cts?.Dispose();
            }
            catch
            {
            }

            // The capture is replaced rather than reopened, so loops still holding the old one
            // find it disposed and end.
            _videoCapture = new VideoCapture();

            // Opened through the DirectShow backend. A false result and a capture that still
            // reports not opened both end in ShowCameraErrorAndExit, which closes the window.
            var cameraOpened = _videoCapture.Open(_camera, VideoCaptureAPIs.DSHOW);

            if (!cameraOpened)
            {
                ShowCameraErrorAndExit();
                return; 
            }

            if (!_videoCapture.IsOpened())
            {
                ShowCameraErrorAndExit();
                return;
            }

            _bgWorkerCameraFeed = new BackgroundWorker { WorkerSupportsCancellation = true };
            _bgWorkerCameraFeed.DoWork += BgWorkerCameraFeed_DoWork;
            // The capture is passed as the worker argument, so the worker keeps this instance
            // after the field is replaced.
            _bgWorkerCameraFeed.RunWorkerAsync(_videoCapture);

            // A fresh token is created after the old one is cancelled, so the new face and barcode
            // loops are not born cancelled. Each loop keeps its own token and capture, so a flip
            // ends the old loops.
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            var videoCapture = _videoCapture;

            if (_facialIntegration != null)
            {
                _faceRecApi = new SafrApi();
                // Started without awaiting. Each loop ends on its own when its token is cancelled
                // or its capture is disposed.
                Task.Run(() => DetectFaceAndMuster(token, videoCapture));
            }

            if(_barcodeSetting != null)
            {
                _barcodeReader = new BarcodeReader();
                Task.Run(() => DetectBarcodeAndMuster(token, videoCapture));
            }
               
        }

        /// <summary>
        /// Grabs and reads the next frame under the capture lock; null once the capture is disposed
        /// or Grab fails. The front camera image is mirrored horizontally so it reads like a
        /// mirror; the rear camera frame is kept as captured.
        /// </summary>
        private Mat ReadFrame(VideoCapture videoCapture)
        {
            Mat frameMat;
            lock (_captureLock)
            {
                if (videoCapture.IsDisposed || !videoCapture.Grab())
                {
                    return null;
                }

                frameMat = videoCapture.RetrieveMat();
            }

            // FlipMode.Y mirrors around the vertical axis, in place, after the lock is released.
            if (!_isRearCamera)
                Cv2.Flip(frameMat, frameMat, FlipMode.Y);
            return frameMat;
        }

        private async Task DetectFaceAndMuster(CancellationToken token, VideoCapture videoCapture)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var frameMat = ReadFrame(videoCapture);
                    if (frameMat == null)
                    {
                        return;
                    }

                    using (frameMat)
                    {
                        // The frame is written to the temp file because the identification call
                        // takes an image path.
                        frameMat.SaveImage(_capturedImagePath);

                        var identifiedFacesResponse = await _faceRecApi.IdentifyFaceFromImage(_capturedImagePath);
                        // A null response, no faces, or no confirmed face all clear the face
                        // boxes. The continue skips the 500 ms delay, so the next frame is read at
                        // once.
                        if (identifiedFacesResponse == null || identifiedFacesResponse.IdentifiedFaces.Count == 0 || !identifiedFacesResponse.IdentifiedFaces.Exists(x => x.Attributes.FaceConfirmed))
                        {
                            ShowFaceBoundingBoxes(null);
                            continue;
                        }

                        // Boxes are drawn for every returned face, confirmed or not. Mustering is
                        // tried only when a confirmed face has a PersonId.
                        ShowFaceBoundingBoxes(identifiedFacesResponse.IdentifiedFaces);

                        if (identifiedFacesResponse.IdentifiedFaces.Exists(x => x.Attributes.FaceConfirmed && x.PersonId != null))
                            MusterPeopleByFace(identifiedFacesResponse.IdentifiedFaces);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged, and the loop moves on to the next frame after the delay.
                    Trace.TraceError($"Something went wrong while running facial recognition: {ex}"); 
                }

                await Task.Delay(500);
            }
        }

        private async Task DetectBarcodeAndMuster(CancellationToken token, VideoCapture videoCapture)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var frameMat = ReadFrame(videoCapture);
                    if (frameMat == null)
                    {
                        return;
                    }

                    using (frameMat)
                    using (var memoryStream = frameMat.ToMemoryStream(".png"))
                    {
                        var results =
                            _barcodeReader.Decode(memoryStream);

                        // Rectangles are drawn for every decoded barcode, including those dropped
                        // as recent just below.
                        ShowBarcodeBoundingBoxes(results, frameMat.Width, frameMat.Height);

                        // Filter out recent barcodes
                        var barcodes = FilterOutRecentBarcodes(results.Select(x => x.Value).ToList());

                        MusterPeopleByBarcode(barcodes);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"Something went wrong while reading barcode: {ex}");
                }

                await Task.Delay(500);
            }
        }

        private void ShowFaceBoundingBoxes(List<IdentifiedFace> faces)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                //remove old bounding boxes
                foreach (var box in BoundingBoxCanvas.Children.OfType<BoundingBox>().ToList())
                    BoundingBoxCanvas.Children.Remove(box);

                // Only BoundingBox children were removed above, so barcode rectangles from the
                // other loop stay on the canvas.
                if (faces == null || faces.Count == 0)
                    return;

                foreach (var face in faces)
                {
                    var boundingBox = new BoundingBox();
                    BoundingBoxCanvas.Children.Add(boundingBox);
                    // Each box is laid out against the window's Width and Height, not the canvas
                    // size.
                    boundingBox.Show(face, Width, Height);
                    // Runs for every face shown, confirmed or not.
                    ShowWarningIfExternalUser(face);
                }
            });
        }

        private void ShowBarcodeBoundingBoxes(List<BarcodeResult> results, double imageWidth, double imageHeight)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                //remove old bounding boxes
                foreach (var rectangle in BoundingBoxCanvas.Children.OfType<System.Windows.Shapes.Rectangle>().ToList())
                    BoundingBoxCanvas.Children.Remove(rectangle);

                // Only Rectangle children were removed, so face boxes stay. An empty result list
                // just clears the old rectangles.
                foreach (var barcode in results)
                {
                    var rectangle = new System.Windows.Shapes.Rectangle();
                    rectangle.Stroke = new SolidColorBrush(Colors.Red);

                    // Image pixels are scaled to canvas units. For a 640 by 480 frame on a 256 by
                    // 192 canvas, a barcode at left 100 and width 200 is drawn at left 40 and
                    // width 80.
                    rectangle.Width = barcode.Rectangle.Width / imageWidth * BoundingBoxCanvas.ActualWidth;
                    rectangle.Height = barcode.Rectangle.Height / imageHeight * BoundingBoxCanvas.ActualHeight;

                    System.Windows.Controls.Canvas.SetLeft(rectangle, barcode.Rectangle.Left / imageWidth * BoundingBoxCanvas.ActualWidth);
                    System.Windows.Controls.Canvas.SetTop(rectangle, barcode.Rectangle.Top / imageHeight * BoundingBoxCanvas.ActualHeight);

                    BoundingBoxCanvas.Children.Add(rectangle);
                }
            });
        }

        private void MusterPeopleByFace(List<IdentifiedFace> identifiedFaces)
        {
            // Unconfirmed faces and faces from other organizations are never mustered here; the
            // latter only raise the warning in ShowWarningIfExternalUser.
            var relevantFaces = identifiedFaces.Where(x => x.Attributes.FaceConfirmed && x.OrganizationSys == DASettings.OrganizationSys);

            foreach (var face in relevantFaces)
            {
                // Pass ContactSys and do not validate face confirmation and failed login attempts
                // We are only going to focus on the roll call profile info
                if (Functions.OpenRollCallProfile(face.ContactSys) != null)
                {
                    // Get user roll call info
                    var sqlDetails = DACommon.CurrentObject.DALocal.GetRollCallDetailsQuery(contactSys: face.ContactSys, activeRollCallOnly: true);
                    // Only the first active roll call row for the contact is used. If there is
                    // none, the face is skipped.
                    var details = DACommon.CurrentObject.DALocal.LoadSQL<DAEIOBoard.BasicData.BDRollCallDetails>(sqlDetails).FirstOrDefault();

                    if (details != null)
                    {
                        // Get user status
                        string sqlStatus = DACommon.CurrentObject.DALocal.GetUsersStatusesQuery(contactSys: face.ContactSys);
                        details.UserStatus = DACommon.CurrentObject.DALocal.LoadSQL<DAEIOBoard.BasicData.BDUsersStatuses>(sqlStatus)
                            .FirstOrDefault();

                        // People already PRESENT are left untouched, so repeated detections do not
                        // rewrite their timestamps.
                        if (details.RollCallStatusText != "PRESENT")
                        {
                            // Checks the current _cts, so nothing is written once unload has
                            // cancelled it.
                            if (!_cts.Token.IsCancellationRequested)
                            {
                                details.RollCallValue = true;
                                details.Timestamp = DateTime.Now;
                                details.SyncRequired = true;
                                details.DateUpdated = DateTime.Now;

                                DACommon.CurrentObject.DALocal.ExecuteNonQuery(
                                    DACommon.CurrentObject.DALocal.InsertUpdateRollCallDetailsQuery(details));

                                // After the local write, the user's group is updated and the
                                // status bar shows the name. A sync starts when auto sync is on.
                                Functions.UpdateUserGroupAccordingToDefaultRollCallView(details.ContactSys);

                                MainWindow.GetInstance.SetTextMessage($"Facial Recognition - {details.UserStatus.FormatFullName()}",
                                    GlobalData.PresentColor, false, StatusBarMessageType.BadgeSwipe);

                                if (DASettings.EnableAutoSynch)
                                    DACommon.CurrentObject.SyncEngine.SynchronizeAsync();
                            }
                        }

                    }
                }
            }
        }

        private void MusterPeopleByBarcode(List<string> barcodes)
        {
            // An empty list returns before any logging or status message, so frames with nothing
            // new stay silent.
            if (barcodes.Count == 0)
                return;

            Trace.WriteLine($"[Barcode]: Items Read: {barcodes.Count}");
            Trace.WriteLine($"[Barcode]: Raw values:\n{string.Join("\n", barcodes)}");

            MainWindow.GetInstance.SetTextMessage($"Barcode - User IDs: {string.Join(", ", barcodes)}");

            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (var userId in barcodes)
                {

                    // Each value is passed as a PIN when the setting validates by PIN only, and
                    // otherwise as the second positional argument. Both calls ask for the roll
                    // call value to be set to true, and they run on the UI thread.
                    if (DASettings.ValidateUserLoginAgainstUserPINOnly)
                        Functions.OpenRollCallProfile(userPin: userId, changeRollCallValue: true, rollCallValue: true);
                    else
                        Functions.OpenRollCallProfile(null, userId, true, true);
                }

            });
        }

        private void CloseIfUserMovedToOtherScreen()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var mainWindowContent = Application.Current.MainWindow.Content;
                // Reflection reads a property named SurfaceContent from the main window's content.
                // The pip stays open only while the type name of that value is one of the three
                // roll call views.
                var surfaceContent = mainWindowContent.GetType().GetProperty("SurfaceContent").GetValue(mainWindowContent);
                string name = surfaceContent.GetType().Name;


                if (name != nameof(RollCallMiniViewUC) && name != nameof(RollCallListUC) &&
                    name != nameof(RollCallProfileUC))
                {
                    this.Close();
                }
            });

        }

        private void ShowCameraErrorAndExit()
        {
            MainWindow.GetInstance.SetTextMessage("Failed to open Camera. Select Default Camera in Hardware Settings.", Colors.Yellow);
            // Stores -1 as the default camera before closing.
            DASettings.DefaultCamera = -1;
            this.Close();
        }

        private List<string> FilterOutRecentBarcodes(List<string> barcodes)
        {
            // Example: for [A, B] where A was added 4 seconds ago, only B is returned, and B is
            // cached for 10 seconds. A value read twice in one frame is returned twice, since both
            // copies pass the check before either is added. Keys share MemoryCache.Default with
            // the PersonIds used by ShowWarningIfExternalUser.
            var items = barcodes.Where(x => !MemoryCache.Default.Contains(x)).ToList();

            foreach (var barcode in items)
                MemoryCache.Default.Add(barcode, barcode, new CacheItemPolicy()
                {
                    AbsoluteExpiration = DateTime.Now.AddSeconds(10)
                });

            return items;
        }

        private void ShowWarningIfExternalUser(IdentifiedFace face)
        {
            // Warns at most once per PersonId every 10 seconds, and only for faces whose
            // organization differs from this one.
            if (face.PersonId != null && face.OrganizationSys != DASettings.OrganizationSys &&
                !MemoryCache.Default.Contains(face.PersonId))
            {
                MainWindow.GetInstance.SetTextMessage("User face is registered under a different organization!",
                    System.Windows.Media.Colors.Yellow);
                MemoryCache.Default.Add(face.PersonId, face.PersonId, new CacheItemPolicy()
                {
                    AbsoluteExpiration = DateTime.Now.AddSeconds(10)
                });
            }
        }

        private void SetWindowProperties()
        {
            var mainWindow = Application.Current.MainWindow;

            Owner = mainWindow;

            // 256 by 192 is the 4:3 ratio that Window_SizeChanged enforces. The window is placed
            // 20 units from the right and 120 from the bottom of the main window's size.
            Width = 256;
            Height = 192;

            Left = mainWindow.ActualWidth - Width - 20;
            Top = mainWindow.ActualHeight - Height - 120;
            // 256 / 8.5 gives a flip button about 30 units wide. Window_SizeChanged keeps the same
            // proportion.
            BtnFlipCamera.Width = this.Width / 8.5;

            // Pressing the left button anywhere on the window drags it.
            MouseDown += (sender, e) =>
            {
                if (e.ChangedButton == MouseButton.Left)
                    DragMove();
            };
        }

        #endregion

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var ratio = 1024.0 / 768;

            double newWidth = e.NewSize.Width;
            double newHeight = e.NewSize.Height;

            // The shorter side grows to restore 4:3. Resizing to 400 by 200 gives 400 / 1.333 =
            // 300 > 200, so the height becomes 300. Resizing to 300 by 300 makes the width 400.
            if (newWidth / ratio > newHeight)
                newHeight = newWidth / ratio;
            else
                newWidth = newHeight * ratio;

            Width = newWidth;
            Height = newHeight;
            BtnFlipCamera.Width= this.Width / 8.5;




        }

    }
}
