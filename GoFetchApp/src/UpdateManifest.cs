/*
 * Holds update manifest fields as public settable properties, a shape JavaScriptSerializer can
 * fill from JSON.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows;

namespace GoFetchApp
{
    public sealed class UpdateManifest
    {
        public string product { get; set; }
        public string version { get; set; }
        public string platform { get; set; }
        /// <summary>
        /// Kept as text; nothing here parses it as a date.
        /// </summary>
        public string publishedAt { get; set; }
        public string download { get; set; }
        public string sha256 { get; set; }
        /// <summary>
        /// A long, so it reads zero when never set.
        /// </summary>
        public long size { get; set; }
    }
}
