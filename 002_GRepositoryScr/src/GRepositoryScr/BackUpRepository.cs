using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using Ionic.Zip;
using log4net;

namespace GRepositories.Models
{
  /// <summary>
  /// A back already exists in package - updateFactory.xml - no need to generate the back up file from here
  /// </summary>
  public class BackUpRepository : BaseRepository
  {
    private readonly ILog log;
    ZipFile Container { get; set; }
    /// <summary>
    /// The instantiation of a backup repository may be done in separate steps - create a new repository in a file, adding items;
		/// to access the contents of an existing repository.
    /// the challenge is to then store the content of the whole update in one file, which will be restored in the device via smart update
    /// </summary>
    /// <param name="_RepositoryType"></param>
    /// <param name="_serial"></param>
    public BackUpRepository(RepositoryType _RepositoryType, string _serial)
    {
      RepType = _RepositoryType;
      log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
      switch (RepType)
      {
        case RepositoryType.BackUp:
          string shortFileName = "BackUp_" + _serial;
          string dirName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Fieldworks Devices\\";
          Manifest = new ManifestList();
          Directory.CreateDirectory(dirName);
          dirName = dirName + shortFileName + ".5kc";
          // The backup archive is always rebuilt from scratch. Any earlier file for this serial is
          // deleted, so the new ZipFile starts with no entries and an empty manifest.
          if (File.Exists(dirName))
          {
            File.Delete(dirName);
          }
          log.Info("Logging from the backup repository");
          Container = new ZipFile(dirName);
          break;
        case RepositoryType.BackUpF:
          shortFileName = "BackUp_Factory";
          dirName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Fieldworks Devices\\";
          Directory.CreateDirectory(dirName);
          dirName = dirName + shortFileName + ".5kc";
          // The factory archive must already exist, since ZipFile.Read throws otherwise. Manifest
          // is set only when the archive holds Manifest.xml.
          Container = ZipFile.Read(dirName);
          ZipEntry zen = Container["Manifest.xml"];
          log.Info("Logging from the Factory");
          if (zen != null)
          {
            XmlSerializer serializer = new XmlSerializer(typeof(ManifestList));
            XmlReader reader = XmlReader.Create(zen.OpenReader());

            Manifest = (ManifestList)serializer.Deserialize(reader);
          }
          break;
      }
    }

    #region methods

    public void AddFromDevice(ManifestItem _item, Byte[] content, string Brand, string Model, string stage)
    {
      if (RepType == RepositoryType.BackUp)
      {
        // Size and CRC are taken over the whole content before the entry is added. Location is set
        // equal to the entry name.
        CopyInfo ci = new CopyInfo();
        ci.Update(content.Length, content);
        _item.Size = ci.theSize;
        _item.Crc = ci.theCrc;
        _item.Stage = stage;
        _item.Location = _item.Name;
        _item.Brand = Brand;
        _item.Model = Model;
        Container.AddEntry(_item.Name, content);
        Manifest.Add(_item);
        log.Info("Item copied from the device to the backup file: " + "Name: " + _item.Name + " Version: " + _item.Version);
      }
      else log.Error("This method can be used only on a Backup repository. Use AddToFactory for a factory repository");
    }

    public void UpdateFactoryFromLocal(BaseRepository local)
    {
      bool IsSame = false;
      bool InFactory = false;
      LocalRepository LR = (LocalRepository)local;
      foreach (ManifestItem manitem in local.Manifest)
      {
        // Only items with an absolute device path are merged, and SimSun.ttc is always left out. A
        // null DevLoc throws here.
        if (manitem.DevLoc.StartsWith("\\") || manitem.DevLoc.StartsWith("/"))
        {
          if (Path.GetFileName(manitem.DevLoc) != "SimSun.ttc")
          {
            ManifestItem itemInFactory = FindinFactory(manitem, out IsSame, out InFactory);
            if (!IsSame)
            {
              if (InFactory)
              {
                Manifest.Add(itemInFactory);
                MemoryStream ms = local.GetEntry(manitem.Name);
                // Content is read under the local name but stored under the versioned name built
                // by FindinFactory.
                Container.AddEntry(itemInFactory.Name, ms);
                log.Info("New version of an existing file copied from local repository to the factory: " + "Name: " + Path.GetFileName(itemInFactory.DevLoc) + " Version: " + itemInFactory.Version);
              }
              else
              {
                Manifest.Add(manitem);
                MemoryStream ms = local.GetEntry(manitem.Name);
                Container.AddEntry(manitem.Name, ms);
                log.Info("New file copied from local repository to the factory: " + "Name: " + Path.GetFileName(manitem.DevLoc) + " Version: " + manitem.Version);
              }
            }
          }
        }
      }
    }

    public void AddToFactory(ManifestItem _item, Byte[] content, string Brand, string Model, Boolean newversion)
    {
      if (RepType == RepositoryType.BackUpF)
      {
        // A new version is stored with its metadata as given. Only brand-new files get size, CRC,
        // brand and model set here, with stage "1".
        if (newversion)
        {
          Container.AddEntry(_item.Name, content);
          Manifest.Add(_item);
          log.Info("New version of an existing file copied to the factory: " + "Name: " + Path.GetFileName(_item.DevLoc) + " Version: " + _item.Version);
        }
        else
        {
          CopyInfo ci = new CopyInfo();
          ci.Update(content.Length, content);
          _item.Size = ci.theSize;
          _item.Crc = ci.theCrc;
          _item.Stage = "1";
          _item.Location = _item.Name;
          _item.Brand = Brand;
          _item.Model = Model;
          Container.AddEntry(_item.Name, content);
          Manifest.Add(_item);
          log.Info("New file copied to the factory: " + "Name: " + _item.Name + " Version: " + _item.Version);
        }
      }
      else log.Error("This method can be used only on a Factory repository. Use AddFromDevice or AddFromFactory for a Backup repository");
    }

    /// <summary>
    /// These are coming from the factory, therefore no need to do the work usualy done in the method above.
    /// They are already baked and fully signed.
    /// </summary>
    /// <param name="_item"></param>
    /// <param name="ms"></param>
    public void AddFromFactory(ManifestItem _item, MemoryStream ms)
    {
      // Item and stream are stored unchanged. DotNetZip reads the stream only when the archive is
      // saved, so it must stay open until then.
      if (RepType == RepositoryType.BackUp)
      {
        Manifest.Add(_item);
        Container.AddEntry(_item.Name, ms);
        log.Info("Item copied from the Factory to the backup file: " + "Name: " + _item.Name + " Version: " + _item.Version);
      }
      else Console.WriteLine("This method can't be used on the factory repository");
    }

    public override MemoryStream GetEntry(string name)
    {
      MemoryStream ms = new MemoryStream();
      // A missing entry name throws here. Rewinding lets callers read the copy from the start.
      Container[name].Extract(ms);
      ms.Seek(0, SeekOrigin.Begin);
      return ms;
    }

    /// <summary>
    /// isSame true - The same item exists in the factory - no action needed
    /// inFactory false - there is not such items in the factory. It will be a brand new item. It has not to be required from the Web
    /// inFactory true - There is not an item with the same version. However the name could be different. Need to check why.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="isSame"></param>
    /// <returns></returns>
    public ManifestItem FindinFactory(ManifestItem item, out Boolean isSame, out Boolean inFactory)
    {
      // DevLoc is compared ignoring case, unlike the ManifestList indexer.
      var query = from it in Manifest.Manifest
                  where string.Equals(it.DevLoc, item.DevLoc, StringComparison.OrdinalIgnoreCase)
                  select it;

      if (query.Count() > 0)
      {
        foreach (ManifestItem mi in query)
        {
          if (BaseRepository.CompareVersion(mi.Version, item.Version) == VersionRelationship.IsSame)
          {
            isSame = true;
            inFactory = true;
            return mi;
          }
        }
        isSame = false;
        inFactory = true;
        ManifestItem item1 = new ManifestItem();
        ManifestItem miold = query.First();
        item1.Size = miold.Size;
        item1.Crc = miold.Crc;
        item1.DevLoc = miold.DevLoc;
        item1.Model = miold.Model;
        item1.Brand = miold.Brand;
        item1.Stage = miold.Stage;
        item1.VersionBase = miold.VersionBase;
        item1.Version = item.Version;
        item1.Name = "V." + item.Version + "." + Path.GetFileName(item.DevLoc);
        item1.Location = item1.Name;
        return item1;
      }
      {
        isSame = false;
        inFactory = false;
        return item;
      }
    }

    public override void StoreManifest()
    {
      if (Container == null) throw new System.AccessViolationException();
      Container.AlternateEncodingUsage = ZipOption.Always;
      String s = GetManifestXML();
      try
      {
        // DotNetZip refuses to add an entry whose name already exists, so the old manifest is
        // removed and the archive saved first. A failure here is only logged, and the add below
        // may then throw.
        if (Container["Manifest.xml"] != null)
        {
          Container.RemoveEntry("Manifest.xml");
          log.Info("Manifest removed");
          Container.Save();
        }
      }
      catch (Exception ex)
      {
        log.Error("Manifest removed error", ex);
      }
      // The manifest is written as UTF-16 text and reaches disk only on the next Save, such as in
      // CloseRepository.
      Container.AddEntry("Manifest.xml", s, Encoding.Unicode);

      log.Info("Manifest added");
    }

    public override void CloseRepository()
    {
      if (Container != null)
      {
        try
        {
          // Save errors are logged, not thrown, so callers cannot tell that the archive was not
          // written.
          Container.Save();
        }
        catch (System.Exception ex)
        {
          log.Error("Error on repository closure: " + this.RepType.ToString(), ex);
        }
      }
    }
    #endregion
  }
}
