namespace CalmeFen
{
    using System;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Logger tool to log information in a logger file.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// A stream writer to save the logger file.
        /// </summary>
        private readonly StreamWriter _streamWriter;

        /// <summary>
        /// Private variable that stores the instance of Logger.
        /// </summary>
        private static Logger _instance;

        /// <summary>
        /// Gets an instance of Logger.
        /// </summary>
        public static Logger Instance 
        {
            get { return _instance ?? (_instance = new Logger()); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Logger"/> class.
        /// </summary>
        private Logger()
        {
            // The log path comes from the working folder at first access, which may differ from
            // the executable's folder. Passing true appends to an existing log instead of
            // overwriting it.
            _streamWriter = new StreamWriter(GetExecutionFolder() + @"\logs.log", true);
        }

        /// <summary>
        /// Method that write the logs and save them in a logger file.
        /// </summary>
        /// <param name="message">
        /// Message to save in the logger file.
        /// </param>
        /// <returns>
        /// If the log was wrote correctly.
        /// </returns>
        public bool WriteLog(string message)
        {
            try
            {
                StringBuilder log = new StringBuilder();
                log.AppendLine("Date: " + DateTime.Now); 
                log.AppendLine("Message: " + message); 
                // AppendLine already ends the text, so WriteLine leaves a blank line between
                // entries.
                _streamWriter.WriteLine(log.ToString());
                // Flushing after each entry puts it in the file at once, because this class never
                // disposes the writer.
                _streamWriter.Flush();
            }
            catch (Exception)
            {
                // Any write failure returns false instead of throwing.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the execution folder.
        /// </summary>
        /// <returns>
        /// A string with a path to the execution folder.
        /// </returns>
        private string GetExecutionFolder()
        {           
            return Environment.CurrentDirectory;
        }
    }
}
