// Stand-in for the maker's audio codec API (SpcApi), which cannot be had here: its wave format
// record, laid out like the Windows WAVEFORMATEX.
using System.Runtime.InteropServices;

namespace SEESpKitSRJobExecutor.Conversion.SECode
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct WAVEFORMATEX
    {
        public ushort wFormatTag;
        public ushort nChannels;
        public uint nSamplesPerSec;
        public uint nAvgBytesPerSec;
        public ushort nBlockAlign;
        public ushort wBitsPerSample;
        public ushort cbSize;

        /// <summary>
        /// All fields zero except cbSize, the count of extra format bytes.
        /// </summary>
        public WAVEFORMATEX(ushort cbSize)
        {
            wFormatTag = 0;
            nChannels = 0;
            nSamplesPerSec = 0;
            nAvgBytesPerSec = 0;
            nBlockAlign = 0;
            wBitsPerSample = 0;
            this.cbSize = cbSize;
        }
    }
}
