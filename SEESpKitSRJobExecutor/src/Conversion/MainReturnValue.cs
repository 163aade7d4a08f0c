namespace SEESpKitSRJobExecutor.Conversion
{
    /// <summary>
    /// Result of a conversion. Values from 1000 up are 1000 plus the converter API's own result.
    /// </summary>
    public enum MainReturnValue
    {
        Success = 0,
        InputFileNameIsEmpty = 1,
        InputAudioFileExtensionIsNotSupported = 2,

        /// <summary>The API could not decode the source or write the target.</summary>
        ConverterFailed = 1001,
        /// <summary>The API cannot handle the source or the target format.</summary>
        ConverterFormatNotSupported = 1002,
        /// <summary>The API threw, so SpcAPIConverter's initial result 10 was kept.</summary>
        ConverterThrewException = 1010,
    }
}
