using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RFC.IOCore
{
    /// <summary>
    /// The framework's persistence steps that every program's persister shares: the compute file's
    /// valid flag and CRC beside it, and the project's group definitions in the project XML.
    /// </summary>
    public class Persister
    {
        /// <summary>
        /// The extension of the file beside a compute file that holds its valid flag ("1" or "0").
        /// </summary>
        public const string VALID_FLAG_EXTENSION = ".valid";

        /// <summary>
        /// The extension of the file beside a compute file that holds its CRC-64 (decimal text).
        /// </summary>
        public const string CRC_EXTENSION = ".crc";

        /// <summary>
        /// True if the compute file exists, its flag file says valid, and (where a CRC was stored) the
        /// file still has the stored CRC.
        /// </summary>
        public static bool LoadComputeFileValidFlag(string compute_file)
        {
            string flag_file = compute_file + VALID_FLAG_EXTENSION;
            if (!File.Exists(compute_file) || !File.Exists(flag_file))
                return false;
            if (File.ReadAllText(flag_file).Trim() != "1")
                return false;
            string crc_file = compute_file + CRC_EXTENSION;
            if (File.Exists(crc_file))
            {
                if (!ulong.TryParse(File.ReadAllText(crc_file).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out ulong stored))
                    return false;
                return stored == RFCPersistence.GetCRCFromFile(compute_file);
            }
            return true;
        }

        /// <summary>
        /// Writes the compute file's valid flag into the flag file beside it.
        /// </summary>
        public static void SaveComputeFileValidFlag(string compute_file, bool valid)
        {
            File.WriteAllText(compute_file + VALID_FLAG_EXTENSION, valid ? "1" : "0");
        }

        /// <summary>
        /// Writes the compute file's CRC-64 into the CRC file beside it.
        /// </summary>
        public static void SaveComputeFileCRC(string compute_file)
        {
            ulong crc = RFCPersistence.GetCRCFromFile(compute_file);
            File.WriteAllText(compute_file + CRC_EXTENSION, crc.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads the project's group definitions (name and member node UIDs of each group) from the
        /// element written by <see cref="SaveGroupInformation"/>; a missing element leaves them as they are.
        /// </summary>
        public static void ReadGroupInformation(XObjectElement xGroups, Project project, XDocumentWithMetadata xDoc)
        {
            if (xGroups == null)
                return;
            project.Groups.Clear();
            foreach (XObjectElement xGroup in xGroups.ObjectElements())
            {
                var group = new GroupModel();
                group.Name = xGroup.Item("Name", group.Name);
                group.UID = xGroup.Item("UID", group.UID);
                XObjectElement xMembers = xGroup.ObjectElement("Members");
                if (xMembers != null)
                    foreach (XObjectElement xMember in xMembers.ObjectElements())
                        group.MemberUIDs.Add(xMember.Element.Value);
                project.Groups.Add(group);
            }
        }

        /// <summary>
        /// Writes the project's group definitions into <paramref name="xGroups"/> and returns it.
        /// </summary>
        public static XObjectElement SaveGroupInformation(XObjectElement xGroups, Project project, XDocumentWithMetadata xDoc)
        {
            foreach (GroupModel group in project.Groups)
            {
                var xGroup = new XObjectElement("Group", typeof(GroupModel));
                xGroup.Item("Name", group.Name);
                xGroup.Item("UID", group.UID);
                var xMembers = new XObjectElement("Members", typeof(ObservableCollection<string>));
                foreach (string uid in group.MemberUIDs)
                    xMembers.Add(new XObjectElement("Member", typeof(string), uid));
                xGroup.Add(xMembers);
                xGroups.Add(xGroup);
            }
            return xGroups;
        }
    }
}
