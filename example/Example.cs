using System;
using System.IO;
using System.Web.Script.Serialization;

namespace GoFetchApp
{
    /// <summary>
    /// Reads an update manifest, then stores and restores a pending job, as the app does with
    /// its model types.
    /// </summary>
    public static class Example
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Example.exe MANIFEST LINK FOLDER");
                return 2;
            }
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            UpdateManifest manifest = serializer.Deserialize<UpdateManifest>(File.ReadAllText(args[0]));
            Console.WriteLine("product:     " + manifest.product);
            Console.WriteLine("version:     " + manifest.version);
            Console.WriteLine("platform:    " + manifest.platform);
            Console.WriteLine("size:        " + manifest.size);
            Console.WriteLine("sha256:      " + manifest.sha256);
            Console.WriteLine("download:    " + manifest.download);
            Console.WriteLine("publishedAt: " + manifest.publishedAt);

            string stored = serializer.Serialize(new PendingJobState { Link = args[1], Destination = args[2] });
            Console.WriteLine("stored job:  " + stored);
            PendingJobState restored = serializer.Deserialize<PendingJobState>(stored);
            Console.WriteLine("Link:        " + restored.Link);
            Console.WriteLine("Destination: " + restored.Destination);
            return 0;
        }
    }
}
