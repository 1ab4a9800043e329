/*
 * Wraps a DriveInfo to give each drive a display string: the drive name followed by a label in
 * parentheses, such as "E:\ (MUSIC)".
 */
using System;
using System.IO;

namespace GoGearManager
{
    class DriveWrapper
    {
        private DriveInfo m_drive;

        public DriveWrapper(DriveInfo drive)
        {
            m_drive = drive;
        }
        public DriveInfo Drive
        {
            get
            {
                return m_drive;
            }
        }

        public string VolumeLabel
        {
            get
            {
                if (m_drive == null)
                    return null;

                // Floppy drives are named from their letter alone, before IsReady or VolumeLabel
                // is read.
                if (m_drive.Name == "A:\\" || m_drive.Name == "B:\\")
                    return "Lecteur de disquettes";

                if (m_drive.DriveType == DriveType.CDRom && !m_drive.IsReady)
                    return "Lecteur de CD/DVD";

                // Reading the label can throw for a drive that is not accessible; the exception is
                // dropped and the type-based fallback below is used, so an unlabeled USB stick
                // shows "Disque amovible".
                try
                {
                    if (m_drive.IsReady && !string.IsNullOrEmpty(m_drive.VolumeLabel))
                        return m_drive.VolumeLabel;
                }
                catch (Exception) { }

                if (m_drive.DriveType == DriveType.Removable)
                    return "Disque amovible";

                return "Disque Local";
            }
        }

        public override string ToString()
        {
            if (m_drive == null)
                return "";

            string volLabel = VolumeLabel;
            if (volLabel != null)
                volLabel = " (" + volLabel + ")";

            return m_drive.Name + volLabel;
        }
    }
}
