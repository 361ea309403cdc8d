/*
 * Declares plain data holders: remote file entries, grouped archive volumes, user settings, a
 * pending job snapshot, cached license state and the result of a license check. It also declares
 * an exception that carries a license error code and a status number. The only logic is in that
 * exception's constructor, which fills in a default code.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Forms = System.Windows.Forms;
using Drawing = System.Drawing;

namespace GoFetchApp
{
    public sealed class RemoteFile
    {
        public string Name;
        public string Link;
        public string RelativeFolder;
        public long Size;
    }

    public sealed class ArchiveSet
    {
        public string Key;
        public string EntryPoint;
        public string DisplayName;
        public bool IsMultipart;
        public bool IsComplete;
        public int FirstOrder;
        /// <summary>
        /// Volumes and Orders are readonly references, so callers can fill the lists but never
        /// replace them; nothing here keeps the two lists the same length.
        /// </summary>
        public readonly List<string> Volumes = new List<string>();
        public readonly List<int> Orders = new List<int>();
    }

    public sealed class AppSettings
    {
        public string Destination { get; set; }
        public bool Extract { get; set; }
        public bool DeleteArchive { get; set; }
        public bool OpenFolder { get; set; }
        public int MaxConcurrentJobs { get; set; }
        public string Language { get; set; }
    }

    public sealed class PendingJobState
    {
        public string Link { get; set; }
        public string Destination { get; set; }
        public bool Extract { get; set; }
        public bool DeleteArchive { get; set; }
        public bool WaitingForPassword { get; set; }
    }

    public sealed class LicenseCacheState
    {
        public string LicenseKey { get; set; }
        public string LeaseToken { get; set; }
        public string Mode { get; set; }
        public string Plan { get; set; }
        /// <summary>
        /// These four timestamps are plain longs that start at zero; this class gives them no unit
        /// and no check on their order.
        /// </summary>
        public long TrialEndsAt { get; set; }
        public long LicenseExpiresAt { get; set; }
        public long LeaseExpiresAt { get; set; }
        public long LastServerTime { get; set; }
    }

    public sealed class LicenseOutcome
    {
        /// <summary>
        /// Every field starts at its default, so an outcome whose Allowed is never set reads as not
        /// allowed, with a null Code, Message and State.
        /// </summary>
        public bool Allowed;
        public bool FromCache;
        public bool OnlineDenied;
        public string Code;
        public string Message;
        public LicenseCacheState State;
    }

    public sealed class LicenseApiException : Exception
    {
        /// <summary>
        /// Both fields are readonly, so they are fixed once the constructor runs.
        /// </summary>
        public readonly string Code;
        public readonly int StatusCode;

        public LicenseApiException(string code, string message, int statusCode) : base(message)
        {
            // A null code becomes "license_error", so Code is never null; the message reaches
            // Exception.Message through the base constructor.
            Code = code ?? "license_error";
            StatusCode = statusCode;
        }
    }
}
