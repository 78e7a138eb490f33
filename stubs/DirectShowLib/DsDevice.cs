// Stand-in for DirectShowLib (not served here): the camera list. There is no DirectShow here, so no
// device is ever listed.

using System;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class DsDevice : IDisposable
    {
        public string Name { get; }

        /// <summary>
        /// Releases the device's COM moniker; the stand-in holds none.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Lists the devices of a DirectShow filter category; the stand-in has none to list.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            return new DsDevice[0];
        }
    }
}
