namespace GRepositories.Models
{
  /// <summary>
  /// Class that is used to inform colleagues about status updates
  /// </summary>
  public class StatusUpdate
  {
    /// <summary>
    /// Reference to the repository which is updating its status
    /// </summary>
    public BaseRepository TheRepository { get; set; }
    /// <summary>
    /// The new status
    /// </summary>
    public RepositoryStatus NewStatus { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="_rep">The repository which is updating its status</param>
    /// <param name="_status">The new status</param>
    public StatusUpdate(BaseRepository _rep, RepositoryStatus _status)
    {
      TheRepository = _rep;
      NewStatus = _status;
    }
  }
}
