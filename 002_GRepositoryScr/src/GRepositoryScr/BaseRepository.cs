using System.IO;
using System.Xml.Serialization;

namespace GRepositories.Models
{
  /// <summary>
  /// The kinds of repository
  /// </summary>
  public enum RepositoryType
  {
    /// <summary>
    /// The backup of one device
    /// </summary>
    BackUp,
    /// <summary>
    /// The factory package, BackUp_Factory.5kc
    /// </summary>
    BackUpF,
    /// <summary>
    /// A local update package
    /// </summary>
    Local
  }

  /// <summary>
  /// How a version stands to another one
  /// </summary>
  public enum VersionRelationship
  {
    IsOlder,
    IsSame,
    IsNewer
  }

  /// <summary>
  /// Whether a repository can be used
  /// </summary>
  public enum RepositoryStatus
  {
    Available,
    Unavailable
  }

  /// <summary>
  /// The base of every repository: a manifest of the items it holds, and their contents.
  /// </summary>
  public abstract class BaseRepository
  {
    /// <summary>
    /// The kind of this repository
    /// </summary>
    public RepositoryType RepType { get; protected set; }

    /// <summary>
    /// The items held in this repository
    /// </summary>
    public ManifestList Manifest { get; protected set; }

    /// <summary>
    /// Extracts the content of an item
    /// </summary>
    /// <param name="name">The name of the item in the repository</param>
    /// <returns>The content, positioned at its start</returns>
    public abstract MemoryStream GetEntry(string name);

    /// <summary>
    /// Stores the manifest in the repository. Nothing to store by default.
    /// </summary>
    public virtual void StoreManifest()
    {
    }

    /// <summary>
    /// Closes the repository. Nothing to close by default.
    /// </summary>
    public virtual void CloseRepository()
    {
    }

    /// <summary>
    /// The manifest as XML text
    /// </summary>
    /// <returns>The serialised <see cref="ManifestList"/></returns>
    public string GetManifestXML()
    {
      XmlSerializer serializer = new XmlSerializer(typeof(ManifestList));
      using (StringWriter writer = new StringWriter())
      {
        serializer.Serialize(writer, Manifest);
        return writer.ToString();
      }
    }

    /// <summary>
    /// Compares two dotted versions by their numbers, so that 1.10 is newer than 1.9
    /// </summary>
    /// <param name="version">The version to compare</param>
    /// <param name="other">The version it is compared with</param>
    /// <returns>How version stands to other</returns>
    public static VersionRelationship CompareVersion(string version, string other)
    {
      int result = ManifestItem.ParseVersion(version).CompareTo(ManifestItem.ParseVersion(other));
      if (result == 0) return VersionRelationship.IsSame;
      return result > 0 ? VersionRelationship.IsNewer : VersionRelationship.IsOlder;
    }
  }
}
