/*
 * Tracks the running size and CRC32 of copied data (CopyInfo) and defines the XML manifest model
 * that is read from and written to the backup and factory containers. ManifestList maps to an
 * "updates" root element whose "file" children become ManifestItem objects, either through
 * XmlSerializer or through the two constructors that read raw attribute or node lists.
 * ManifestItem also compares dotted version strings and checks a copied file's size and CRC
 * against the values the manifest expects.
 */
using System;
using System.Collections.Generic;
using Ionic.Zip;
using System.Xml;
using System.Xml.Serialization;
using Ionic.Zlib;
using System.Xml.XPath;
using log4net;


namespace GRepositories.Models
{
  /// <summary>
  /// Accumulates size and checksum across successive buffers, so one instance can follow a file
  /// copied in chunks, with theCrc always reflecting every byte seen so far.
  /// </summary>
  public class CopyInfo
  {
    private Crc32 theHash;
    public Int64 theSize { get; set; }
    public UInt32 theCrc { get; set; }
    public CopyInfo()
    {
      theHash = new Crc32();
      theSize = 0;
    }

    /// <summary>
    /// Only the first numberBytes of buffer are counted and hashed, so a partly filled read buffer
    /// can be passed as is.
    /// </summary>
    public void Update(Int32 numberBytes, Byte[] buffer)
    {
      theSize = theSize + numberBytes;
      theHash.CRC32_UpdateChecksum(buffer, numberBytes);
      theCrc = theHash.GetChecksum();
    }

    public void Update(ZipEntry ze)
    {
      string Info = ze.Info;
    }
  }

  #region Worklist Objects

  [Serializable()]
  [XmlRoot(ElementName = "updates")]
  public class ManifestList
  {
    [XmlAttribute(AttributeName = "version")]
    public string Version { get; set; }
    [XmlAttribute(AttributeName = "serialnumber")]
    public string Serialnumber { get; set; }
    [XmlAttribute(AttributeName = "forced")]
    public Boolean Forced { get; set; }
    [XmlAttribute(AttributeName = "changelog")]
    public string ChangeLog { get; set; }
    [XmlAttribute(AttributeName = "modelcodes")]
    public string ModelCode { get; set; }
    [XmlElement(ElementName = "description")]
    public string Description { get; set; }
    [XmlElement(ElementName = "file")]
    public List<ManifestItem> Manifest { get; set; }
    public ManifestList()
    {
      Manifest = new List<ManifestItem>();
    }

    public void Add(ManifestItem theItem)
    {
      Manifest.Add(theItem);
    }

    /// <summary>
    /// Linear search by DevLoc with an exact, case-sensitive match; the first match wins and null
    /// means no entry has that path.
    /// </summary>
    public ManifestItem this[string _filename]
    {
      get
      {
        foreach (ManifestItem thisDwnItem in Manifest)
        {
          if (thisDwnItem.DevLoc == _filename) return thisDwnItem;
        }
        return null;
      }
    }

    /// <summary>
    /// Public GetEnumerator lets foreach iterate a ManifestList directly through the language's
    /// enumerator pattern, without implementing IEnumerable.
    /// </summary>
    public List<ManifestItem>.Enumerator GetEnumerator()
    {
      return Manifest.GetEnumerator();
    }

    public long Count
    {
      get
      {
        return Manifest.Count;
      }
    }
  }

  [Serializable()]
  public class ManifestItem
  {
    // At the most basic level a Manifest Item will have the following data:
    // url of the file ( including file name )
    // the expected crc of the file
    // the expected size ( uncompressed size if applicable ) of the file
    #region Serialisable fields/Propereties
    [XmlAttribute(AttributeName = "name")]
    public string Name { get; set; }
    [XmlAttribute(AttributeName = "version")]
    public string Version { get; set; }
    [XmlAttribute(AttributeName = "versionbase")]
    public string VersionBase { get; set; }
    [XmlAttribute(AttributeName = "stage")]
    public string Stage { get; set; }
    [XmlAttribute(AttributeName = "brand")]
    public string Brand { get; set; }
    [XmlAttribute(AttributeName = "model")]
    public string Model { get; set; }
    [XmlAttribute(AttributeName = "devloc")]
    public string DevLoc { get; set; }
    [XmlAttribute(AttributeName = "location")]
    public string Location { get; set; }
    [XmlAttribute(AttributeName = "option")]
    public string Option { get; set; }
    [XmlAttribute(AttributeName = "crc")]
    public long Crc { get; set; }
    [XmlAttribute(AttributeName = "size")]
    public long Size { get; set; }
    [XmlAttribute(AttributeName = "url")]
    public string Url { get; set; }
    #endregion
    #region Constructors
    public ManifestItem()
    { }

    /// <summary>
    /// Attribute names are matched case-insensitively; crc and size go through Convert.ToInt64,
    /// which throws on non-numeric text, and unknown attributes are only reported to the console.
    /// </summary>
    public ManifestItem(XmlAttributeCollection xmlc)
    {
      foreach (XmlAttribute item in xmlc)
      {
        switch (item.Name.ToLower())
        {
          case "name":
            Name = item.Value;
            Console.WriteLine("Processing file " + item.Value);
            break;
          case "version":
            Version = item.Value;
            break;
          case "versionbase":
            VersionBase = item.Value;
            break;
          case "stage":
            Stage = item.Value;
            break;
          case "brand":
            Brand = item.Value;
            break;
          case "model":
            Model = item.Value;
            break;
          case "devloc":
            DevLoc = item.Value;
            break;
          case "location":
            Location = item.Value;
            break;
          case "crc":
            Crc = Convert.ToInt64(item.Value);
            break;
          case "size":
            Size = Convert.ToInt64(item.Value);
            break;
          case "option":
            Option = item.Value;
            break;
          case "url":
            Url = item.Value;
            break;
          default:
            Console.WriteLine("Unhandled attribute " + item.Name);
            break;
        }
      }
    }

    /// <summary>
    /// Reads child element names instead of attributes: path becomes Location, fileversion Version
    /// and filename Name, while date and productversion are accepted but dropped.
    /// </summary>
    public ManifestItem(XmlNodeList _theParams)
    {
      foreach (XmlNode item in _theParams)
      {
        switch (item.Name.ToLower())
        {
          case "path":
            Location = item.InnerText;
            break;
          case "fileversion":
            Version = item.InnerText;
            break;
          case "filename":
            Name = item.InnerText;
            break;
          case "date":
          case "productversion":
            break;
          default:
            Console.WriteLine("ManifestItem Ctor: Unrecognised parameter {0}", item.Name);
            break;
        }
      }
    }
    #endregion
    #region Methods

    internal static Version ParseVersion(string input)
    {
      string[] thisSegmentArray = input.Split('.');
      int[] segment = new int[4];
      for (int i = 0; i < thisSegmentArray.Length; i++)
      {
        segment[i] = 0;
        int.TryParse(thisSegmentArray[i], out segment[i]);
      }
      return new Version(segment[0], segment[1], segment[2], segment[3]);
    }

    /// <summary>
    /// Strictly greater only: equal versions return false.
    /// </summary>
    public virtual bool IsNewerThan(ManifestItem compareWith)
    {
      if (ParseVersion(this.Version).CompareTo(ParseVersion(compareWith.Version)) > 0) { return true; }
      return false;
    }

    /// <summary>
    /// A stored Crc of 0 counts as unknown, so the computed CRC is written into this item and the
    /// check passes on size alone; otherwise both size and CRC must match.
    /// </summary>
    public bool CheckInfo(CopyInfo info)
    {
      if (this.Size != info.theSize) return false;
      if (this.Crc == 0) this.Crc = info.theCrc;
      else if (this.Crc != info.theCrc) return false;
      return true;
    }
    #endregion
  }
  #endregion
}
