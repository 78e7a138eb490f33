/*
 * Lists the DirectShow video input devices by name and works with positions in that list: it steps
 * to the next camera with wrap-around, and guesses from a camera's name whether it faces the rear.
 */
using DirectShowLib;
using System.Collections.Generic;
using System.Linq;

namespace ZenreVio.Classes
{
    public class CameraHelper
    {
        public static List<string> GetAvailableCameras()
        {
            var cameraNames = new List<string>();
            var videoInputDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            foreach (DsDevice device in videoInputDevices)
            {
                cameraNames.Add(device.Name);
                // Each device is disposed as soon as its name is copied, so only plain strings
                // leave the method.
                device.Dispose();
            }

            return cameraNames;
        }

        public static  int GetNextCameraIndex(int currentCamera)
        {
            var cameras = GetAvailableCameras();
            // Wraps past the last camera: with three cameras, current index 2 gives (2 + 1) % 3 =
            // 0.
            return (currentCamera + 1) % cameras.Count;
        }
        public static bool DetectRearCamera(int camera)
        {
            // A negative index means no camera, so it never counts as rear.
            if(camera < 0)
            {
                return false;
            }
            string[] rearCameraKeywords = new[] { "main", "rear", "back", "primary" };
            DsDevice[] videoInputDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            // The name is read and lower-cased before the devices are disposed; the keyword test
            // below is a case-insensitive substring match, so a name containing "Rear" counts.
            var cameraName = videoInputDevices[camera].Name.ToLowerInvariant();
            foreach (DsDevice device in videoInputDevices)
            {
                device.Dispose();
            }
            return rearCameraKeywords.Any(keyword => cameraName.Contains(keyword));
        }
    }
}
