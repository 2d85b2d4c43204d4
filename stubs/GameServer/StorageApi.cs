// Stand-in for the game's blob and table storage (reached through SAS addresses): the config
// workbook, the asset bundle list and files, saves, voices, and the log and analytics table rows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using UUNI.Utilities;

namespace GameServer
{
    public class StorageApi
    {
        private const string FileListName = "filelist.csv";
        private static readonly Regex EntityPath = new Regex(@"^/([A-Za-z0-9_]+)\(PartitionKey='(.*)',RowKey='(.*)'\)$");

        private readonly ServerState _state;
        private readonly string _configPath;
        private readonly string _assetsDir;

        public StorageApi(ServerState state, string configPath, string assetsDir)
        {
            _state = state;
            _configPath = configPath;
            _assetsDir = assetsDir;
        }

        /// <summary>
        /// The config's version: its last write time in seconds since 2000, so a newer file gives a
        /// higher version and the game's cached copy is replaced.
        /// </summary>
        public int ConfigVersion
        {
            get
            {
                if (_configPath == null || !File.Exists(_configPath))
                {
                    return 0;
                }
                DateTime written = File.GetLastWriteTimeUtc(_configPath);
                return (int)((written - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / TimeSpan.TicksPerSecond);
            }
        }

        /// <summary>
        /// GET and PUT of /blob/{container}/{name}.
        /// </summary>
        public async Task HandleBlobAsync(HttpContext context, string container, string name)
        {
            string method = context.Request.Method;
            if (container == "config" || container == "assets")
            {
                if (method != "GET")
                {
                    context.Response.StatusCode = 403;
                    return;
                }
                byte[] content = container == "config" ? ReadConfig() : ReadAsset(name);
                await WriteBlobAsync(context, content);
                return;
            }
            string key = container + "/" + name;
            if (method == "PUT")
            {
                // The body is stored as sent, whatever the x-ms-blob-type header says; Azure's Put
                // Blob rejects a request without that header with 400.
                byte[] body = await ReadBodyAsync(context);
                lock (_state.SyncRoot)
                {
                    _state.Blobs[key] = body;
                    _state.Save();
                }
                context.Response.StatusCode = 201;
                return;
            }
            if (method == "GET")
            {
                byte[] content;
                lock (_state.SyncRoot)
                {
                    _state.Blobs.TryGetValue(key, out content);
                }
                await WriteBlobAsync(context, content);
                return;
            }
            context.Response.StatusCode = 405;
        }

        /// <summary>
        /// POST of an entity to /table/{table}: inserts (or replaces) the row.
        /// </summary>
        public async Task HandleTableInsertAsync(HttpContext context, string table)
        {
            JObject entity = await ReadEntityAsync(context);
            if (entity == null || entity["PartitionKey"] == null || entity["RowKey"] == null)
            {
                context.Response.StatusCode = 400;
                return;
            }
            lock (_state.SyncRoot)
            {
                // An entity whose keys are already in the table is replaced here and the reply is
                // 200, while Azure's Insert Entity answers 409 Conflict for an existing entity and
                // 201 Created (or 204 with Prefer: return-no-content) for a new one.
                Rows(table)[(string)entity["PartitionKey"] + "|" + (string)entity["RowKey"]] = entity;
                _state.Save();
            }
            context.Response.StatusCode = 200;
        }

        /// <summary>
        /// True when the path names an entity, /{Table}(PartitionKey='..',RowKey='..').
        /// </summary>
        public static bool IsEntityPath(string path)
        {
            return EntityPath.IsMatch(Uri.UnescapeDataString(path));
        }

        /// <summary>
        /// MERGE of an entity at /{Table}(PartitionKey='..',RowKey='..'): inserts the row or merges
        /// the properties into the row there.
        /// </summary>
        public async Task HandleEntityMergeAsync(HttpContext context)
        {
            Match match = EntityPath.Match(Uri.UnescapeDataString(context.Request.Path.Value));
            JObject entity = await ReadEntityAsync(context);
            if (!match.Success || entity == null)
            {
                context.Response.StatusCode = 400;
                return;
            }
            string partitionKey = match.Groups[2].Value;
            string rowKey = match.Groups[3].Value;
            lock (_state.SyncRoot)
            {
                Dictionary<string, JObject> rows = Rows(match.Groups[1].Value);
                JObject row;
                string key = partitionKey + "|" + rowKey;
                if (!rows.TryGetValue(key, out row))
                {
                    row = new JObject();
                    rows[key] = row;
                }
                // No Timestamp property or ETag is added to the row here, unlike Azure Table
                // storage, which sets both on every write.
                row.Merge(entity);
                row["PartitionKey"] = partitionKey;
                row["RowKey"] = rowKey;
                _state.Save();
            }
            // Azure answers a successful merge with 204 No Content, not 200. The If-Match header,
            // which there separates Merge Entity (the row must exist) from Insert Or Merge, is not
            // read here.
            context.Response.StatusCode = 200;
        }

        private Dictionary<string, JObject> Rows(string table)
        {
            Dictionary<string, JObject> rows;
            if (!_state.Tables.TryGetValue(table, out rows))
            {
                rows = new Dictionary<string, JObject>();
                _state.Tables[table] = rows;
            }
            return rows;
        }

        /// <summary>
        /// Encrypt(UTF-8 workbook text), or null when there is no config file.
        /// </summary>
        private byte[] ReadConfig()
        {
            if (_configPath == null || !File.Exists(_configPath))
            {
                return null;
            }
            return Cryptography.Encrypt(File.ReadAllBytes(_configPath));
        }

        /// <summary>
        /// The encrypted file list ("name,md5,level,size" lines) of the bundle folder, or one bundle
        /// file's bytes.
        /// </summary>
        private byte[] ReadAsset(string name)
        {
            if (name == FileListName)
            {
                var list = new StringBuilder();
                foreach (string file in AssetFiles())
                {
                    byte[] bytes = File.ReadAllBytes(file);
                    string relative = Path.GetRelativePath(_assetsDir, file).Replace('\\', '/');
                    string md5 = Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();
                    list.Append(relative).Append(',').Append(md5).Append(',').Append(Level(relative)).Append(',')
                        .Append((bytes.Length / 1024f).ToString(CultureInfo.InvariantCulture)).Append('\n');
                }
                return Cryptography.Encrypt(Encoding.UTF8.GetBytes(list.ToString()));
            }
            string path = AssetFiles().FirstOrDefault(f => Path.GetRelativePath(_assetsDir, f).Replace('\\', '/') == name);
            return path == null ? null : File.ReadAllBytes(path);
        }

        /// <summary>
        /// The level a bundle's path names ("level20/animalsprefabs/..." is 20), else 0: files above the
        /// player's level are left to the game's background download.
        /// </summary>
        private static int Level(string relative)
        {
            int level;
            string folder = relative.Split('/')[0];
            return folder.StartsWith("level", StringComparison.Ordinal) && int.TryParse(folder.Substring(5), out level) ? level : 0;
        }

        private IEnumerable<string> AssetFiles()
        {
            if (string.IsNullOrEmpty(_assetsDir) || !Directory.Exists(_assetsDir))
            {
                return new string[0];
            }
            return Directory.GetFiles(_assetsDir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal);
        }

        private static async Task WriteBlobAsync(HttpContext context, byte[] content)
        {
            if (content == null)
            {
                context.Response.StatusCode = 404;
                context.Response.ContentType = "application/xml";
                await context.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"utf-8\"?><Error><Code>BlobNotFound</Code><Message>The specified blob does not exist.</Message></Error>");
                return;
            }
            context.Response.StatusCode = 200;
            // Every blob is served as application/octet-stream with no ETag or Last-Modified
            // header, while Azure returns the content type stored with the blob along with those
            // headers.
            context.Response.ContentType = "application/octet-stream";
            await context.Response.Body.WriteAsync(content, 0, content.Length);
        }

        private static async Task<byte[]> ReadBodyAsync(HttpContext context)
        {
            using (var memory = new MemoryStream())
            {
                await context.Request.Body.CopyToAsync(memory);
                return memory.ToArray();
            }
        }

        private static async Task<JObject> ReadEntityAsync(HttpContext context)
        {
            try
            {
                return JObject.Parse(Encoding.UTF8.GetString(await ReadBodyAsync(context)));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
