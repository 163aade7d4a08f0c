using System;

namespace SEESpKitSRJobExecutor.Conversion.Exceptions
{
    /// <summary>No input file was given to the converter.</summary>
    public class SPCAPIConvCommandLineIncorrectException : Exception
    {
        public SPCAPIConvCommandLineIncorrectException()
            : base("The converter needs the input audio file as its first argument.") { }
    }

    /// <summary>The input file name is empty.</summary>
    public class SPCAPIConvInputFileNameEmptyException : Exception
    {
        public SPCAPIConvInputFileNameEmptyException()
            : base("The input audio file name is empty.") { }
    }

    /// <summary>Whether the input file exists could not be told; the cause, if any, is inner.</summary>
    public class SPCAPIConvInputFileNameInvalidException : Exception
    {
        public SPCAPIConvInputFileNameInvalidException(Exception innerException)
            : base("The input audio file name is invalid or cannot be checked.", innerException) { }
    }

    /// <summary>The input file does not exist.</summary>
    public class SPCAPIConvInputFileNotExistsException : Exception
    {
        public SPCAPIConvInputFileNotExistsException()
            : base("The input audio file does not exist.") { }
    }
}
