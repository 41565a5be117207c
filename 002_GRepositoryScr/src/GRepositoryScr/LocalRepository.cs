using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Ionic.Zip;

namespace GRepositories.Models
{
  /// <summary>
  /// A repository over a local update package: a .5kc zip holding the files and their Manifest.xml
  /// </summary>
  public class LocalRepository : BaseRepository
  {
    string PackagePath { get; set; }

    /// <summary>
    /// Opens a local update package and reads its manifest
    /// </summary>
    /// <param name="_path">The path of the .5kc package</param>
    public LocalRepository(string _path)
    {
      RepType = RepositoryType.Local;
      PackagePath = _path;
      using (ZipFile container = ZipFile.Read(_path))
      {
        XmlSerializer serializer = new XmlSerializer(typeof(ManifestList));
        Manifest = (ManifestList)serializer.Deserialize(XmlReader.Create(container["Manifest.xml"].OpenReader()));
      }
    }

    public override MemoryStream GetEntry(string name)
    {
      MemoryStream ms = new MemoryStream();
      using (ZipFile container = ZipFile.Read(PackagePath))
      {
        container[name].Extract(ms);
      }
      ms.Seek(0, SeekOrigin.Begin);
      return ms;
    }
  }
}
