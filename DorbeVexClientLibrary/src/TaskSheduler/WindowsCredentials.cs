namespace DorbeVex.Client.Library.TaskSheduler
{
    /// <summary>
    /// The Windows account a scheduled task runs as.
    /// </summary>
    public class WindowsCredentials
    {
        public WindowsCredentials(string user, string password)
        {
            User = user;
            Password = password;
        }

        public string User { get; private set; }

        public string Password { get; private set; }
    }
}
