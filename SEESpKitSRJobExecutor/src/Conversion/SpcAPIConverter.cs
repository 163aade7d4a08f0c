/*
 * Converts one audio file named on the command line into a 16 kHz, 16-bit mono PCM WAV file next
 * to it. Init must run first: it checks the arguments and the file's existence and stores the
 * source FileInfo, or throws a specific exception. Convert then derives the target name and hands
 * off to PerformConvert, which picks a wrapper call by extension and maps the wrapper's integer
 * result onto MainReturnValue. Without a successful Init, Convert returns InputFileNameIsEmpty.
 */
using SEESpKitSRJobExecutor.Conversion.Exceptions;
using SEESpKitSRJobExecutor.Conversion.Extensions;
using SEESpKitSRJobExecutor.Conversion.SECode;
using System;
using System.Diagnostics;
using System.IO;

namespace SEESpKitSRJobExecutor.Conversion
{
    public class SpcAPIConverter
    {
        /// <summary>
        /// Only Init sets this field, keeping the whole argument array; only element 0 is read.
        /// </summary>
        string[] m_args = null;

        FileInfo m_sourceAudioFile = null;
        /// <summary>
        /// Returns this so a caller can chain it, as in new SpcAPIConverter().Init(args).Convert().
        /// </summary>
        public SpcAPIConverter Init(string[] commandLineArgs)
        {
            if (commandLineArgs == null || commandLineArgs.Length == 0 || String.IsNullOrEmpty(commandLineArgs[0]))
            {
                throw new SPCAPIConvCommandLineIncorrectException();
            }

            if (String.IsNullOrEmpty(commandLineArgs[0]))
            {
                throw new SPCAPIConvInputFileNameEmptyException();
            }

            m_args = commandLineArgs;
            m_sourceAudioFile = new FileInfo(m_args[0]);

            // The check reports a caught exception or a null IsFileExists when the path cannot be
            // evaluated. Both cases become the invalid-name exception, which carries the caught
            // exception.
            var checkFileExistsResult = m_sourceAudioFile.FileExists();
            if (checkFileExistsResult.ExceptionCaught != null || (checkFileExistsResult.IsFileExists == null))
            {
                throw new SPCAPIConvInputFileNameInvalidException(checkFileExistsResult.ExceptionCaught);
            }

            if (checkFileExistsResult.IsFileExists == false)
            {
                throw new SPCAPIConvInputFileNotExistsException();
            }

            return this;
        }

        public MainReturnValue Convert()
        {
            if (m_sourceAudioFile == null)
            {
                return MainReturnValue.InputFileNameIsEmpty;
            }

            // The extension keeps its dot, so C:\x\a.DSS gives ".dss" and the target
            // C:\x\a.convertedwav.
            string ext = m_sourceAudioFile.Extension.ToLower();
            // A source that already has the target extension gets a second suffix, so the converter
            // never writes over its own input.
            ConvertedAudioFileName = Path.ChangeExtension(m_sourceAudioFile.FullName, ext == ".convertedwav" ? ".converted.convertedwav" : ".convertedwav");

            return PerformConvert(ext, ConvertedAudioFileName);
        }

        private MainReturnValue PerformConvert(string extensionToLower, string targetAudioFileName)
        {
            // Convert
            int result = 10;
            Console.WriteLine("Starting to convert {0} file to {1}", extensionToLower, targetAudioFileName);
            
            Stopwatch stopWatch = Stopwatch.StartNew();
            
            try
            {
                // The format is passed by reference to whichever wrapper call runs.
                WAVEFORMATEX targetWaveFormat = getTargetWaveFormat(m_sourceAudioFile);

                var spcApiWrapper = new SPCAPIWrapper();

                // The branches are tested in order, with substring matches on the lowercased
                // extension; ".convertedwav" does not contain ".wav", so it needs its own test.
                if (extensionToLower.Contains(".wav") || extensionToLower.Contains(".convertedwav"))   // our 8s WAV has for some reason extension .convertedwav
                {
                    result = spcApiWrapper.ConvertWAVToWAV(m_sourceAudioFile.FullName, targetAudioFileName, ref targetWaveFormat);
                }
                else if (extensionToLower.Contains(".dss") || extensionToLower.Contains(".ds2"))
                {
                    result = spcApiWrapper.ConvertDSSToWAV(m_sourceAudioFile.FullName, targetAudioFileName, ref targetWaveFormat);
                }
                else if (extensionToLower.Contains(".mp3"))
                {
                    result = spcApiWrapper.ConvertMP3ToWAV(m_sourceAudioFile.FullName, targetAudioFileName, ref targetWaveFormat);
                }
                else if (extensionToLower.Contains(".wma"))
                {
                    result = spcApiWrapper.ConvertWMAToWAV(m_sourceAudioFile.FullName, targetAudioFileName, ref targetWaveFormat);
                }
                else
                {
                    // The finally block still stops the stopwatch, but the timing line below is
                    // not printed for this path.
                    return MainReturnValue.InputAudioFileExtensionIsNotSupported;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error when converting file: {0} ", m_sourceAudioFile);
                Console.WriteLine("Exception details: {0} ", e.ToString());
                Console.WriteLine("InnerException details: {0} ", e.InnerException);
            }
            finally
            {
                // we like to output time just even when an exception takes place
                stopWatch.Stop();
            }

            // This line also runs after a caught exception, printing whatever result holds at that
            // point.
            Console.WriteLine("Conversion result: {0} millisecs: {1}", result, stopWatch.ElapsedMilliseconds);


            // check result
            if (result != 0)
            {
                if (result == 23)
                {
                    // For this one code, the source is copied over the target unchanged
                    // (overwriting it) and the job counts as a success.
                    File.Copy(m_sourceAudioFile.FullName, targetAudioFileName, true);
                    // set the result to ok
                    result = 0;
                }
            }

            if (result != 0)
            {
                // A nonzero wrapper code is shifted into the 1000 range, so a code of 5 becomes
                // (MainReturnValue)1005.
                return (MainReturnValue)(1000 + result);
            }

            return MainReturnValue.Success;
        }

        private WAVEFORMATEX getTargetWaveFormat(FileInfo sourceFileInfo)
        {
            // 16k mono wav is required for recogniser process	
            WAVEFORMATEX targetFormat = new WAVEFORMATEX(0);
            {
                // wFormatTag 1 is uncompressed PCM.
                targetFormat.wFormatTag = 1;
                targetFormat.nChannels = 1;
                targetFormat.nSamplesPerSec = 16000;
                // The byte rate is nSamplesPerSec × nBlockAlign: 16000 × 2 = 32000, where
                // nBlockAlign is 1 channel × 16 bits / 8 = 2 bytes.
                targetFormat.nAvgBytesPerSec = 32000;
                targetFormat.nBlockAlign = 2;    // there is only one data sample - but it is 16 bit long
                targetFormat.wBitsPerSample = 16;
            }

            return targetFormat;
        }

        /// <summary>
        /// This stays null until Convert runs and is set before conversion starts, even if the
        /// conversion later fails.
        /// </summary>
        public string ConvertedAudioFileName { get; private set; } = null;
    }
}
