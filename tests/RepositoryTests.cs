/*
 * Exercises the repository library against real package files: tests build backup packages under
 * the user's documents folder, reopen them, check entries, manifests and CRCs, then delete the
 * files. Writing a package always follows the same order: add items, store the manifest, then
 * close the repository. The remaining tests cover parsing manifest items from XML, version
 * comparison, CopyInfo's running size and CRC, mediator channels and assembly metadata.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using GRepositories;
using GRepositories.Models;
using Ionic.Zip;
using Xunit;

namespace GRepositories.Models.Tests
{
  public class RepositoryTests
  {
    /// <summary>
    /// Nine ASCII digits; the tests expect size 9 and CRC 0xCBF43926, the standard CRC-32 check
    /// value for this input.
    /// </summary>
    static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

    /// <summary>
    /// The tests open and delete files at this path after closing a repository, so they rely on
    /// packages landing here.
    /// </summary>
    static string PackagePath(string serial)
    {
      return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Fieldworks Devices\\BackUp_" + serial + ".5kc";
    }

    /// <summary>
    /// Name is the last path segment, so "/Windows/a.exe" gives "a.exe".
    /// </summary>
    static ManifestItem Item(string devLoc, string version)
    {
      return new ManifestItem { Name = Path.GetFileName(devLoc), DevLoc = devLoc, Version = version };
    }

    static void WritePackage(string serial, params ManifestItem[] items)
    {
      BackUpRepository repository = new BackUpRepository(RepositoryType.BackUp, serial);
      foreach (ManifestItem item in items)
      {
        // Each entry's content is its DevLoc followed by its Version, so a test can tell which
        // package an entry was copied from.
        repository.AddFromDevice(item, Encoding.ASCII.GetBytes(item.DevLoc + item.Version), "Brand", "Model", "2");
      }
      repository.StoreManifest();
      repository.CloseRepository();
    }

    [Fact]
    public void BackUpStoresDeviceAndFactoryItemsWithTheirManifest()
    {
      // A fresh GUID serial keeps this package from colliding with files from other runs.
      string serial = Guid.NewGuid().ToString("N");
      BackUpRepository repository = new BackUpRepository(RepositoryType.BackUp, serial);
      ManifestItem item = Item("/Windows/ga5k.exe", "1.2");

      repository.AddFromDevice(item, Check, "Brand", "GA5000", "2");
      repository.AddFromFactory(Item("/Windows/font.ttc", "1.0"), new MemoryStream(new byte[] { 7 }));
      repository.StoreManifest();
      repository.CloseRepository();

      // AddFromDevice fills Size and Crc on the item and sets Location to the entry name inside
      // the package.
      Assert.Equal(9, item.Size);
      Assert.Equal(0xCBF43926, item.Crc);
      Assert.Equal("ga5k.exe", item.Location);
      Assert.Equal(Check, repository.GetEntry("ga5k.exe").ToArray());
      using (ZipFile package = ZipFile.Read(PackagePath(serial)))
      {
        // Entries keep insertion order, and the Manifest.xml written by StoreManifest comes last.
        Assert.Equal(new[] { "ga5k.exe", "font.ttc", "Manifest.xml" }, package.EntryFileNames);
      }
      File.Delete(PackagePath(serial));
    }

    [Fact]
    public void FactoryFindsAddsAndUpdatesFromALocalPackage()
    {
      WritePackage("Factory", Item("/Windows/a.exe", "1.9"));
      // BackUpF with an empty serial reads the package written just above under the serial
      // Factory.
      BackUpRepository factory = new BackUpRepository(RepositoryType.BackUpF, "");
      bool isSame, inFactory;

      Assert.Equal("1.9", factory.Manifest["/Windows/a.exe"].Version);
      // Lookup by device location ignores case, so /windows/A.EXE matches /Windows/a.exe.
      factory.FindinFactory(Item("/windows/A.EXE", "1.9"), out isSame, out inFactory);
      Assert.True(isSame && inFactory);
      // 1.10 is newer than 1.9, so a new item named V.1.10.a.exe is returned, carrying the stored
      // entry's CRC.
      ManifestItem newer = factory.FindinFactory(Item("/Windows/a.exe", "1.10"), out isSame, out inFactory);
      Assert.True(!isSame && inFactory);
      Assert.Equal("V.1.10.a.exe", newer.Name);
      Assert.Equal(factory.Manifest["/Windows/a.exe"].Crc, newer.Crc);
      ManifestItem missing = Item("/Windows/c.dll", "1.0");
      // An item absent from the factory comes back as the same object, with both flags false.
      Assert.Same(missing, factory.FindinFactory(missing, out isSame, out inFactory));
      Assert.False(isSame || inFactory);

      factory.AddToFactory(missing, Check, "Brand", "GA5000", false);
      Assert.Equal(0xCBF43926, missing.Crc);

      string local = Guid.NewGuid().ToString("N");
      WritePackage(local, Item("/Windows/a.exe", "1.10"), Item("/Windows/b.dll", "2.0"), Item("/Windows/c.dll", "1.0"), Item("/Windows/SimSun.ttc", "1.0"));
      // Of a.exe 1.10, b.dll, c.dll and SimSun.ttc, only V.1.10.a.exe and b.dll get added: c.dll
      // is already present and the font is left out.
      factory.UpdateFactoryFromLocal(new LocalRepository(PackagePath(local)));
      factory.StoreManifest();
      factory.CloseRepository();

      BackUpRepository reopened = new BackUpRepository(RepositoryType.BackUpF, "");
      Assert.Equal(new[] { "a.exe", "c.dll", "V.1.10.a.exe", "b.dll" }, reopened.Manifest.Manifest.ConvertAll(i => i.Name));
      // The versioned entry holds the local package's bytes, DevLoc plus Version.
      Assert.Equal("/Windows/a.exe1.10", Encoding.ASCII.GetString(reopened.GetEntry("V.1.10.a.exe").ToArray()));
      reopened.CloseRepository();
      File.Delete(PackagePath(local));
      File.Delete(PackagePath("Factory"));
    }

    [Fact]
    public void ManifestItemsReadFromXmlAndCompareVersions()
    {
      XmlDocument doc = new XmlDocument();
      doc.LoadXml("<r><file name='a.exe' version='1.9' devloc='\\Windows\\a.exe' crc='9' size='3' extra='x'/>" +
        "<app><path>\\Windows\\a.exe</path><fileversion>1.10</fileversion><filename>a.exe</filename><productversion>1.10.0.0</productversion><date>20230101T000000</date></app></r>");
      // The unknown extra attribute is included to show that parsing tolerates it.
      ManifestItem fromFile = new ManifestItem(doc.DocumentElement.FirstChild.Attributes);
      ManifestItem fromApp = new ManifestItem(doc.DocumentElement.LastChild.ChildNodes);

      Assert.Equal("\\Windows\\a.exe", fromFile.DevLoc);
      Assert.Equal(9, fromFile.Crc);
      Assert.Equal("\\Windows\\a.exe", fromApp.Location);
      Assert.Equal("a.exe", fromApp.Name);
      // Version parts compare as numbers, not text, so 10 beats 9.
      Assert.True(fromApp.IsNewerThan(fromFile));
      Assert.False(fromFile.IsNewerThan(fromApp));

      CopyInfo info = new CopyInfo();
      info.Update(3, Check);
      // The stored Crc of 9 differs from the copied CRC, so the check fails.
      Assert.False(fromFile.CheckInfo(info));
      // A zero Crc makes CheckInfo accept and adopt the copied CRC.
      fromFile.Crc = 0;
      Assert.True(fromFile.CheckInfo(info));
      Assert.Equal(info.theCrc, fromFile.Crc);
      // A size mismatch (4 against 3) fails even after the CRC was adopted.
      fromFile.Size = 4;
      Assert.False(fromFile.CheckInfo(info));

      Assert.Equal(VersionRelationship.IsNewer, BaseRepository.CompareVersion("1.10", "1.9"));
      Assert.Equal(VersionRelationship.IsOlder, BaseRepository.CompareVersion("1.9", "1.10"));
      // Missing trailing parts count as zero, so 1.2 equals 1.2.0.0.
      Assert.Equal(VersionRelationship.IsSame, BaseRepository.CompareVersion("1.2", "1.2.0.0"));
    }

    [Fact]
    public void CopyInfoSumsSizeAndCrcOverBlocks()
    {
      CopyInfo info = new CopyInfo();
      // Only the first count bytes of each buffer are used: 4 of Check, then 5 of the next array
      // with 0xFF dropped, giving the same CRC as one pass over all nine digits.
      info.Update(4, Check);
      info.Update(5, new byte[] { 0x35, 0x36, 0x37, 0x38, 0x39, 0xFF });

      Assert.Equal(9, info.theSize);
      Assert.Equal(0xCBF43926, info.theCrc);
    }

    [Fact]
    public void MediatorNotifiesOnlyTheChannelsColleagues()
    {
      object local = null, web = null;
      // The mediator is static, so these handlers stay registered after this test ends.
      GRepositoriesMediatorMessages.TheMediator.Register(GRepositoriesMediatorMessages.LocalRepositoryStatusUpdate, args => local = args);
      GRepositoriesMediatorMessages.TheMediator.Register(GRepositoriesMediatorMessages.WebRepositoryStatusUpdate, args => web = args);
      StatusUpdate update = new StatusUpdate(null, RepositoryStatus.Available);

      GRepositoriesMediatorMessages.TheMediator.NotifyColleagues(GRepositoriesMediatorMessages.LocalRepositoryStatusUpdate, update);

      Assert.Same(update, local);
      Assert.Null(web);
    }

    [Fact]
    public void AssyInfoReadsItsAssembly()
    {
      Assert.NotNull(AssyInfo.Instance);
      Assert.Equal("GRepositories", AssyInfo.AppTitle);
      Assert.Equal("1.0.0.0", AssyInfo.AppVersion);
      Assert.Equal("Copyright (c) Peldarix", AssyInfo.AppCopyright);
    }
  }
}
