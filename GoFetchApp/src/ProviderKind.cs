/*
 * Declares ten provider kinds as an enum with no explicit values, so GoFile is zero.
 */
using System.Net.Http;
using System.Web.Script.Serialization;
using Microsoft.Win32;

namespace GoFetchApp
{
    public enum ProviderKind
    {
        GoFile,
        PixelDrain,
        FileMirage,
        UploadHive,
        OneFichier,
        UsersDrive,
        AnonFileDe,
        UploadBay,
        DirectHttp,
        /// <summary>
        /// Unknown comes last and takes the value nine.
        /// </summary>
        Unknown,
    }
}
