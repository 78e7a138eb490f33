using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DAEIOBoard;
using ZenreVio.ControlsEventArgs;
using ZenreVio.Services.Facial.Safr;
using GlobalLibrary;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using DAEIOBoard.BasicData;
using ZenreVio.Classes;
using ZenreVio.Services.Facial.Safr.Models;

namespace ZenreVio.Controls.Facial;

public partial class FaceRegistrationUC : BaseControl, INotifyPropertyChanged {
	/// <summary>
	/// Every handler reads _args, so this control expects a UserFaceRegControlEventArgs. Any other
	/// ControlEventArgs leaves it null.
	/// </summary>
	private readonly UserFaceRegControlEventArgs _args = null;
	private readonly SafrApi _safrApi = null;
	/// <summary>
	/// One temp file is shared. The identify loop and the capture both overwrite it with the latest
	/// frame.
	/// </summary>
	private readonly string _capturedImagePath = Path.Combine(Path.GetTempPath(), "swmusterpic.jpg");
	private readonly BitmapImage _qualityViolationYesIcon = new BitmapImage(new Uri("/Images/x-icon-dark.png", UriKind.Relative));
	private readonly BitmapImage _qualityViolationNoIcon = new BitmapImage(new Uri("/Images/action-icon-dark.png", UriKind.Relative));
	private CancellationTokenSource _cts;
	private VideoCapture _videoCapture;
	/// <summary>
	/// Held while a frame is read and while the capture is disposed, so no read runs on a disposed
	/// capture.
	/// </summary>
	private readonly object _captureLock = new object();
	private Task _identifyTask = Task.CompletedTask;
	private BackgroundWorker _bgWorkerCameraFeed;
	private BitmapImage _faceIdImage = null;
	private int _camera;
	private bool _captureMode = false;
	private bool _isRearCamera = false;
	private bool _captureBtnEnabled = false;


	public event PropertyChangedEventHandler PropertyChanged;


	public FaceRegistrationUC() {
		InitializeComponent();
		DataContext = this;
	}

	public FaceRegistrationUC(ControlEventArgs e) : this() {
		ControlEventArgs = e;
		_args = e as UserFaceRegControlEventArgs;
		_safrApi = new SafrApi();
		_camera = DASettings.DefaultCamera;
		_isRearCamera = CameraHelper.DetectRearCamera(_camera);
	}




	#region EVENT HANDLERS
	private void FaceRegistrationUC_Loaded(object sender, RoutedEventArgs e)
	{
		LoadUserDetails();
	}

	
	/// <summary>
	/// Runs until CancelAsync on its own worker, or until its own capture is disposed. Front cameras
	/// are mirrored on Y so the preview acts like a mirror.
	/// Invoke blocks until the UI thread has copied the frame, so disposing it afterwards is safe.
	/// The 30 ms sleep caps the preview at about 33 fps.
	/// </summary>
	private void BgWorkerCameraFeed_DoWork(object sender, DoWorkEventArgs e) {
		var worker = (BackgroundWorker)sender;
		var videoCapture = (VideoCapture)e.Argument;
		while (!worker.CancellationPending) {
			Mat frameMat;
			lock (_captureLock) {
				if (videoCapture.IsDisposed) break;
				frameMat = videoCapture.RetrieveMat();
			}
			if (!_isRearCamera) Cv2.Flip(frameMat, frameMat, FlipMode.Y);
			try {
				Dispatcher.Invoke(() =>
				{
					ImageCameraFeed.Source = frameMat.ToWriteableBitmap();
				});
			}
			finally {
				frameMat?.Dispose();
			}

			Thread.Sleep(30);
		}
	}


	private void BtnRegister_Click(object sender, RoutedEventArgs e)
	{
		_captureMode = true;
		RaisePropertyChangedAll();
		OpenCamera();
	}

	private async void BtnUnregister_Click(object sender, RoutedEventArgs e) {
		if (_args.FaceInfo == null || !_args.FaceInfo.HasFaceId) return;
		bool? res = new MessageWindow("Facial data will be deleted permanently. Continue?").ShowDialog();
		if (res.GetValueOrDefault()) {
			if (await UnregisterFace(_args.FaceInfo.PersonId)) {
				ResetState(true);
			}
		}
	}

	/// <summary>
	/// The token is cancelled and the identify loop awaited before the file is rewritten, so that
	/// loop no longer uses the shared image. The frame is flipped the same way as the preview, so
	/// the service gets what staff saw.
	/// </summary>
	private async void BtnCapture_Click(object sender, RoutedEventArgs e)
	{
		//Stopping the camera process
		_cts.Cancel();
		_captureMode = false;
		CaptureBtnEnabled = false;

		Mat capturedFrame;
		lock (_captureLock) {
			_videoCapture.Grab();
			capturedFrame = _videoCapture.RetrieveMat();
		}
		using (capturedFrame) {
			if (!_isRearCamera) Cv2.Flip(capturedFrame, capturedFrame, FlipMode.Y);
			await Task.WhenAny(_identifyTask);
			capturedFrame.SaveImage(_capturedImagePath);
		}

		//Registering face
		string message;
		bool success;
		if (_args.FaceInfo?.HasFaceId ?? false) {
			success = await _safrApi.UpdateFaceId(_args.FaceInfo.PersonId, _capturedImagePath);
			message = success ? "Successfully updated face!" : "Failed to update face...";
		}
		else {
			string personId = await _safrApi.Register(_capturedImagePath, new UpdatePersonRequest(){ContactSys = _args.User.ContactSys, OrganizationSys = DASettings.OrganizationSys,
				FirstName = _args.User.FirstName, LastName = _args.User.LastName, Email = _args.User.EmailAddress, Phone = _args.User.Phone});
			success = personId != null;
			message = success ? "Successfully registered face!" : "Failed to register face...";

			if (success) {
				_args.FaceInfo = _args.FaceInfo ?? new Person(); //create FaceInfo if it doesn't exist yet
				_args.FaceInfo.PersonId = personId; //must set before setting HasFaceIdInternal
				_args.FaceInfo.HasFaceIdInternal = true;
			}
		}

		if (success) {
			// Clearing the cached image makes LoadFaceIdImage, called from ResetState, download
			// the new face.
			_faceIdImage = null;
		}

		ResetState();

		MainWindow.GetInstance.SetTextMessage(message, success ? Colors.Yellow : Colors.Red);
	}

	private void BtnCameraFlip_Click(object sender, RoutedEventArgs e) {
		int oldCamera = _camera;
		_camera = CameraHelper.GetNextCameraIndex(_camera); //getting the next device ID
		_isRearCamera = CameraHelper.DetectRearCamera(_camera);

		// An unchanged index means there is no other camera, so the running one is kept open.
		if (_camera == oldCamera) return;

		if (DASettings.RememberLastUsed) 
			DASettings.DefaultCamera = _camera;

		OpenCamera();
	}

	private void BtnCancel_Click(object sender, RoutedEventArgs e) {
		if (_captureMode) {
			ResetState();
			return;
		}

		// The breadcrumb list ends with this view. With [A, B, this], idx is 1, which is B.
		var idx = MainWindow.BreadCrumbItems.Count - 2; //getting index of parent view
		if (idx >= 0) {
			//go back to same user details (so its "context" will be remembered)
			if (MainWindow.BreadCrumbItems[idx] is RollCallDataControlEventArgs parentView) {
				parentView.CurrentDetailsIndex = _args.CurrentUserIndexInList;
			}
		}

		MainWindow.BackBreadCrumb();
	}

	private void FaceRegistrationUC_Unloaded(object sender, RoutedEventArgs e) {
		ResetState();
	}
	#endregion EVENT HANDLERS




	#region OTHER METHODS
	private void LoadUserDetails() {
		txtName.Text = _args.User.FormatFullName();
		LoadProfilePicture();
		LoadFaceIdImage();
	}

	private void LoadProfilePicture() {
		ImageProfilePic.Visibility = Visibility.Hidden; //set initially
		LabelNoProfilePic.Visibility = Visibility.Visible;
		if (!string.IsNullOrWhiteSpace(_args.User.ContactPictureLocation)) {
			var img = Functions.GetPersonImage(_args.User.ContactPictureLocation);
			if (img == null) {
				MainWindow.GetInstance.SetTextMessage("Could not load user's image, please try again later.", Colors.Yellow);
				return;
			}
			ImageProfilePic.Source = img;
			// Width is bounded to 1/5 to 1/4 of the primary screen. For 1920 px that is 384 to 480
			// px.
			ImageProfilePic.MinWidth = SystemParameters.PrimaryScreenWidth / 5d;
			ImageProfilePic.MaxWidth = SystemParameters.PrimaryScreenWidth / 4d;

			ImageProfilePic.Visibility = Visibility.Visible;
			LabelNoProfilePic.Visibility = Visibility.Hidden;
		}
	}

	/// <summary>
	/// A cached image is reused. Otherwise it downloads on a worker thread, where .Result blocks
	/// only that thread. The completed handler runs on the UI thread and raises the bindings, which
	/// hides the loading label.
	/// </summary>
	private void LoadFaceIdImage() {
		if (_args.FaceInfo == null || !_args.FaceInfo.HasFaceId) return;

		if (_faceIdImage != null) {
			ImageFaceIdPic.Source = _faceIdImage;
			return;
		}

		//Load image from SAFR
		LabelFaceIdPicLoading.Visibility = Visibility.Visible;
		var bw = new BackgroundWorker();
		bw.DoWork += (sender, e) => {
			_faceIdImage = Task.Run(async () => {
				return await _safrApi.DownloadFaceImage(_args.FaceInfo.PersonId);
			}).Result;
		};
		bw.RunWorkerCompleted += (sender, e) => {
			ImageFaceIdPic.Source = _faceIdImage;
			RaisePropertyChangedAll();
		};

		bw.RunWorkerAsync();
	}

	/// <summary>
	/// The previous worker, capture and token are released before reopening, so a camera switch
	/// never leaves two feeds running. The new identify loop starts only after the previous one has
	/// ended. Cleanup errors are ignored.
	/// </summary>
	private void OpenCamera() {
		//Clean up previous aquired resources
		try {
			_bgWorkerCameraFeed?.CancelAsync();
			lock (_captureLock) { _videoCapture?.Dispose(); }
			_cts?.Cancel();
			_cts?.Dispose();
		} catch { }

		_videoCapture = new VideoCapture();
		// The feed and identify loop start only after the device opens. On failure, capture mode
		// is left.
		if (!_videoCapture.Open(_camera, VideoCaptureAPIs.DSHOW) || !_videoCapture.IsOpened()) {
			ShowCameraErrorAndReset();
			return;
		}

		_bgWorkerCameraFeed = new BackgroundWorker { WorkerSupportsCancellation = true };
		_bgWorkerCameraFeed.DoWork += BgWorkerCameraFeed_DoWork;
		_bgWorkerCameraFeed.RunWorkerAsync(_videoCapture);

		// The loop gets its own token and capture, so replacing the fields never keeps an old
		// loop running.
		_cts = new CancellationTokenSource();
		var token = _cts.Token;
		var videoCapture = _videoCapture;
		var previousLoop = _identifyTask;
		_identifyTask = Task.Run(() => PrepareForRegistration(token, videoCapture, previousLoop));
	}

	/// <summary>
	/// The loop snapshots a frame and asks the service to identify it. With no confirmed face it
	/// retries at once. After a handled face it waits 500 ms. It first waits for the previous loop,
	/// which may still be sending the shared file.
	/// </summary>
	private async Task PrepareForRegistration(CancellationToken token, VideoCapture videoCapture, Task previousLoop) {
		CaptureBtnEnabled = false;
		await Task.WhenAny(previousLoop);

		do {
			lock (_captureLock) {
				if (videoCapture.IsDisposed) break;
				videoCapture.Grab();
				using var mat = videoCapture.RetrieveMat();
				if (!_isRearCamera) Cv2.Flip(mat, mat, FlipMode.Y);
				mat.SaveImage(_capturedImagePath);
			}

			var identifiedFaces = await _safrApi.IdentifyFaceFromImage(_capturedImagePath);
			// The identify call can outlast a capture or reset, so cancellation is checked after
			// it returns.
			if (token.IsCancellationRequested) break;

			if (identifiedFaces == null || identifiedFaces.IdentifiedFaces.Count == 0 || !identifiedFaces.IdentifiedFaces.Exists(x => x.Attributes.FaceConfirmed)) {
				ShowBoundingBoxes(null, token); //Clear bounding boxes
				continue;
			}
			var face = identifiedFaces.IdentifiedFaces.FirstOrDefault(x => x.Attributes.FaceConfirmed);

			// If staff decline, or unregistering the other user fails, the loop ends and the
			// screen has already been reset.
			if (!await HandleFaceRegisteredWithOtherUser(face)) break;

			//Adding bounding box
			ShowBoundingBoxes(face, token);

			//Checking QC
			ShowQualityHints(face);
			
			await Task.Delay(500);
		} while (!token.IsCancellationRequested);
	}

	/// <summary>
	/// All three scores must pass. With pose 0.6, contrast 0.5 and sharpness 0.39, only sharpness
	/// fails, and Capture stays disabled.
	/// </summary>
	private void ShowQualityHints(IdentifiedFace face) {
		//Show help icons for bad quality
		bool cpqViolation = face.Attributes.CenterPoseQuality < 0.59;

		bool fcqViolation = face.Attributes.ContrastQuality < 0.45;

		bool fsqViolation = face.Attributes.SharpnessQuality < 0.4;
		Dispatcher.Invoke(() =>
		{
			LabelCpq.Foreground = cpqViolation ? Brushes.Red : Brushes.Green;
			LabelCpq.ToolTip = cpqViolation ? "Look into the camera and keep your face straight" : null;
			IconCpq.Source = cpqViolation ? _qualityViolationYesIcon : _qualityViolationNoIcon;

			LabelFsq.Foreground = fsqViolation ? Brushes.Red : Brushes.Green;
			LabelFsq.ToolTip = fsqViolation ? "Try cleaning the camera lens, or use a different camera" : null;
			IconFsq.Source = fsqViolation ? _qualityViolationYesIcon : _qualityViolationNoIcon;

			LabelFcq.Foreground = fcqViolation ? Brushes.Red : Brushes.Green;
			LabelFcq.ToolTip = fcqViolation ? "Move to a contrasty background, and/or reduce/increase light as necessary" : null;
			IconFcq.Source = fcqViolation ? _qualityViolationYesIcon : _qualityViolationNoIcon;
		});
		//Only allow button click if quality is good
		if (_captureMode) {
			CaptureBtnEnabled = !(cpqViolation || fsqViolation || fcqViolation);
		}
	}

	private void ShowBoundingBoxes(IdentifiedFace face, CancellationToken token) {
		Dispatcher.Invoke(() =>
		{
			BoundingBoxCanvas.Children.Clear();
			// The canvas is cleared first. Nothing is drawn after cancellation, so a late result
			// leaves no stale box.
			if (face == null || token.IsCancellationRequested) return;
			var box = new BoundingBox();
			BoundingBoxCanvas.Children.Add(box);
			box.Show(face, ImageCameraFeed.ActualWidth, ImageCameraFeed.ActualHeight);
		});
	}

	/// <summary>
	/// Returns true when the face has no PersonId or matches this user in this organization. It
	/// also returns true once the other registration is removed. Otherwise the screen resets and it
	/// returns false.
	/// </summary>
	private async Task<bool> HandleFaceRegisteredWithOtherUser(IdentifiedFace face) {
		if (face.PersonId == null || (face.OrganizationSys == DASettings.OrganizationSys && face.ContactSys == _args.User.ContactSys))
			return true;

		var originalOrganizationMessage = face.OrganizationSys != DASettings.OrganizationSys ? $" in a different organization ({face.OrganizationSys})" : "";
		string message = $"Face is registered with another user ({face.ContactSys}){originalOrganizationMessage}." +
						" Registering your face for this user will remove you from the other user.\n\nProceed?";
		bool unregistered = false;
		// The dialog must run on the UI thread. The returned task is awaited so the result is set
		// before it is read.
		await Dispatcher.Invoke(async () =>
		{
			bool? res = new MessageWindow(message).ShowDialog();
			if (!res.GetValueOrDefault()) return;

			unregistered = await UnregisterFace(face.PersonId);
		});

		// This runs on the identify loop's thread, and ResetState sets UI properties.
		if (!unregistered)
		{
			Dispatcher.Invoke(() => ResetState());
		}

		return unregistered;
	}

	private async Task<bool> UnregisterFace(string personId) {
		var success = await _safrApi.Unregister(personId);
		MainWindow.GetInstance.SetTextMessage(success ? "Successfully unregistered face!" : "Failed to unregister face...", success ? Colors.Yellow : Colors.Red);

		return success;
	}

	private void RaisePropertyChangedAll()
	{
		// Called from worker threads, so property notifications are marshalled to the UI thread.
		Dispatcher.Invoke(() =>
		{
			NotifyPropertyChanged(nameof(HasFaceId));
			NotifyPropertyChanged(nameof(UnregisterBtnOpacity));
			NotifyPropertyChanged(nameof(FaceRegStatus));
			NotifyPropertyChanged(nameof(FaceRegStatusIcon));
			NotifyPropertyChanged(nameof(VisibilityRegisterBtn));
			NotifyPropertyChanged(nameof(VisibilityCaptureBtn));
			NotifyPropertyChanged(nameof(VisibilityNoFaceIdImage));
			NotifyPropertyChanged(nameof(VisibilityCameraFeed));

			//Manually triggering these, otherwise won't show until navigate back!
			ImageFaceIdPic.Visibility = VisibilityFaceIdImage;
			LabelFaceIdPicLoading.Visibility = VisibilityFaceIdLoading;
		});
	}

	private void ShowCameraErrorAndReset()
	{
		MainWindow.GetInstance.SetTextMessage("Failed to open Camera. Select Default Camera in Hardware Settings.", Colors.Yellow);
		ResetState();
		DASettings.DefaultCamera = -1;
	}

	/// <summary>
	/// resetFace is used after an unregister. It drops the face info and cached image, so the
	/// screen shows Unregistered. It also runs on Unloaded, so leaving the screen releases the
	/// camera.
	/// </summary>
	private void ResetState(bool resetFace=false) {
		if (resetFace) {
			_args.FaceInfo = null;
			_faceIdImage = null;
		}
		_captureMode = false;
		LoadFaceIdImage(); //reload (if its there)
		RaisePropertyChangedAll();

		//Clean up resources
		try {
			_bgWorkerCameraFeed?.CancelAsync();
			_bgWorkerCameraFeed?.Dispose();
			_cts?.Cancel();
			_cts?.Dispose();
			lock (_captureLock) { _videoCapture?.Dispose(); }
		} catch { }
	}
	#endregion OTHER METHODS




	#region TRIGGER BINDING
	private void NotifyPropertyChanged([CallerMemberName] string propertyName = "") {
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	public bool HasFaceId => _args.FaceInfo?.HasFaceId ?? false;
	public string FaceRegStatus => _captureMode ? "Setup in Progress" : (HasFaceId ? "Registered" : "Unregistered");
	public string FaceRegStatusIcon => $"/ZenreVio;component/Images/Facial/face-id-icon-{(HasFaceId ? "white-check.png" : "white.png")}";
	public Visibility VisibilityRegisterBtn => !_captureMode ? Visibility.Visible : Visibility.Hidden;
	public Visibility VisibilityCaptureBtn => !_captureMode ? Visibility.Hidden : Visibility.Visible;
	public Visibility VisibilityNoFaceIdImage => HasFaceId ? Visibility.Hidden : Visibility.Visible;
	public Visibility VisibilityFaceIdImage => !HasFaceId ? Visibility.Hidden : Visibility.Visible;
	/// <summary>
	/// Loading shows only while a face exists but its image has not arrived yet.
	/// </summary>
	public Visibility VisibilityFaceIdLoading => !HasFaceId || _faceIdImage != null ? Visibility.Hidden : Visibility.Visible;
	public Visibility VisibilityCameraFeed => _captureMode ? Visibility.Visible : Visibility.Hidden;
	public bool CaptureBtnEnabled {
		get => _captureBtnEnabled; set {
			_captureBtnEnabled = value;
			NotifyPropertyChanged(nameof(CaptureBtnEnabled));
			NotifyPropertyChanged(nameof(CaptureBtnOpacity));
		}
	}
	public double CaptureBtnOpacity {
		get {
			if (!_captureBtnEnabled) return .5;
			return 1;
		}
	}
	public double UnregisterBtnOpacity => HasFaceId ? 1 : .5;
	#endregion
}
