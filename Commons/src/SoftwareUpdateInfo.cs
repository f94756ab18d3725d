using System;
using System.Xml;

namespace Commons {
    /// <summary>
    /// The latest version of a product as the PBX offers it.
    /// </summary>
    public class SoftwareUpdateInfo {
        public string Product { get; set; }
        public string Version { get; set; }
        public string DownloadUrl { get; set; }
        public string InstallerFileHash { get; set; }
        public string InstallerFileName { get; set; }
        public int InstallerFileSize { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string ReleaseInfo { get; set; }

        /// <summary>
        /// Writes the file SoftwareUpdater.exe reads: one update element, a child per field.
        /// </summary>
        public void writeToXml(string fileName) {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("update");
            doc.AppendChild(root);
            Action<string, string> add = (name, value) => root.AppendChild(doc.CreateElement(name)).InnerText = value ?? "";
            add("product", Product);
            add("version", Version);
            add("download_url", DownloadUrl);
            add("file_hash", InstallerFileHash);
            add("file_name", InstallerFileName);
            add("file_size", InstallerFileSize.ToString());
            add("release_date", ReleaseDate.ToString("s"));
            add("release_info", ReleaseInfo);
            doc.Save(fileName);
        }
    }
}
