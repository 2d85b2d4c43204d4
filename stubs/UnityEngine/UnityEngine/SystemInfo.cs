// Stand-in for Unity's SystemInfo (engine replaced by a plain .NET stand-in): this machine, with no graphics device.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>The game runs as its phone build (Application.platform is Android).</summary>
        public static DeviceType deviceType
        {
            // The value is fixed whatever machine this runs on, while Unity reports the real
            // device's type, Desktop on a computer.
            get { return DeviceType.Handheld; }
        }

        /// <summary>
        /// A hash of /etc/machine-id (else the machine name) and the data folder: one device per data
        /// folder, the same on every run on it, as a phone's id follows the phone.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string machineId = ReadFirstLine("/etc/machine-id") ?? Environment.MachineName;
                string dataFolder = Path.GetDirectoryName(Application.persistentDataPath);
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(machineId + "\n" + dataFolder));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static string deviceName
        {
            get { return Environment.MachineName; }
        }

        public static string deviceModel
        {
            get { return ReadFirstLine("/sys/class/dmi/id/product_name") ?? RuntimeInformation.OSArchitecture.ToString(); }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static string processorType
        {
            get { return CpuInfo("model name") ?? RuntimeInformation.ProcessArchitecture.ToString(); }
        }

        /// <summary>In MHz, 0 where the machine does not say.</summary>
        public static int processorFrequency
        {
            get
            {
                double mhz;
                string text = CpuInfo("cpu MHz");
                return text != null && double.TryParse(text, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out mhz) ? (int)mhz : 0;
            }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        /// <summary>In MB.</summary>
        public static int systemMemorySize
        {
            // This is the memory the .NET garbage collector may use, which a container or heap
            // hard limit can make smaller than the system memory Unity reports.
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        // No graphics device: the values Unity reports for its null device.
        public static int graphicsMemorySize
        {
            get { return 0; }
        }

        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }

        public static GraphicsDeviceType graphicsDeviceType
        {
            get { return GraphicsDeviceType.Null; }
        }

        public static string graphicsDeviceVersion
        {
            get { return "NULL 1.0 [1.0]"; }
        }

        public static int graphicsShaderLevel
        {
            get { return 0; }
        }

        public static bool graphicsMultiThreaded
        {
            get { return false; }
        }

        public static int maxTextureSize
        {
            get { return 0; }
        }

        public static bool supportsShadows
        {
            get { return false; }
        }

        public static bool supportsRawShadowDepthSampling
        {
            get { return false; }
        }

        public static bool supportsRenderTextures
        {
            get { return false; }
        }

        public static bool supportsMotionVectors
        {
            get { return false; }
        }

        public static bool supportsRenderToCubemap
        {
            get { return false; }
        }

        public static bool supportsImageEffects
        {
            get { return false; }
        }

        public static bool supports3DTextures
        {
            get { return false; }
        }

        public static bool supports2DArrayTextures
        {
            get { return false; }
        }

        public static CopyTextureSupport copyTextureSupport
        {
            get { return CopyTextureSupport.None; }
        }

        public static bool supportsComputeShaders
        {
            get { return false; }
        }

        public static bool supportsInstancing
        {
            get { return false; }
        }

        public static bool supportsSparseTextures
        {
            get { return false; }
        }

        public static int supportedRenderTargetCount
        {
            get { return 0; }
        }

        public static int supportsStencil
        {
            get { return 0; }
        }

        public static NPOTSupport npotSupport
        {
            get { return NPOTSupport.None; }
        }

        private static string ReadFirstLine(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                string line = File.ReadAllText(path).Trim();
                return line.Length == 0 ? null : line;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        private static string CpuInfo(string key)
        {
            const string path = "/proc/cpuinfo";
            if (!File.Exists(path))
            {
                return null;
            }
            foreach (string line in File.ReadLines(path))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim() == key)
                {
                    return line.Substring(colon + 1).Trim();
                }
            }
            return null;
        }
    }
}
