namespace CopyDb
{
    /// <summary>
    /// Various Constants
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// ibd File extension
        /// </summary>
        public static string IBD_EXTENSION = ".ibd";
        /// <summary>
        /// MySql Command time out length
        /// </summary>
        public static int COMMAND_TIMEOUT = 0;
        /// <summary>
        /// Character set used for importing files
        /// </summary>
        public static string CHARACTER_SET = "utf8mb4";
        /// <summary>
        /// Collation used for importing files
        /// </summary>
        public static string COLLATION = "utf8mb4_0900_ai_ci";
    } // class Constants

} // namespace CopyDb
