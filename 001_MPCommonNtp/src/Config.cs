namespace MPCommon
{
    public static class Config
    {
        /// <summary>
        /// Turns on the library's detailed logging.
        /// </summary>
        public static bool Debug;
    }
}
