namespace DorbeVex.Client.Library.MVP
{
    /// <summary>
    /// Loads the presenters of the client program's windows.
    /// </summary>
    public interface IPresenterLoader
    {
    }

    /// <summary>
    /// Builds the client program's windows.
    /// </summary>
    public interface IBuild
    {
    }
}
