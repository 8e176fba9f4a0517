namespace DalnoDex.Core.Clients.Downloaders
{
    /// <summary>
    /// Form fields of a /reservation/cbt_download request (property names are the field names;
    /// only string properties, as HttpClientHelper.FromObject requires).
    /// </summary>
    public class DownloadParameters
    {
        /// <summary>
        /// The file to download, e.g. "&lt;path&gt;/data-index" (the field DownloadService sends to the same endpoint)
        /// </summary>
        public string filename { get; }

        public DownloadParameters(string path)
        {
            filename = path;
        }
    }

    /// <summary>
    /// Form fields of a debug question request
    /// </summary>
    public class DebugQuestionParameters
    {
        public string statement_ids { get; }
        public string reservation_id { get; }

        public DebugQuestionParameters(string statementIds, string reservationId)
        {
            statement_ids = statementIds;
            reservation_id = reservationId;
        }
    }

    /// <summary>
    /// Form fields of a test program debug question request
    /// </summary>
    public class TestProgramDebugQuestionParameters
    {
        public string statement_ids { get; }
        public string test_program_user_id { get; }
        public string skill { get; }
        public string path { get; }
        public string session_id { get; }

        public TestProgramDebugQuestionParameters(string statementIds, string testProgramUserId, string skill, string path, string sessionId)
        {
            statement_ids = statementIds;
            test_program_user_id = testProgramUserId;
            this.skill = skill;
            this.path = path;
            session_id = sessionId;
        }
    }
}
