// Stand-in for the usage server that Page.xaml.cs reads, which can't be reached from here. It
// serves the two requests that the gadget makes, their query strings ignored, from a CSV data
// file read at each request: one figure a line, "yyyy-MM-dd HH:mm,usage,capacity,saving" in
// local time, the newest last. The gadget reaches it as its HTTP proxy.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace UsageApi
{
    public static class UsageServer
    {
        private record Figure(DateTime Time, int Usage, int Capacity, bool Saving);

        /// <summary>
        /// Arguments: the data file, then the URL to listen on (http://127.0.0.1:8080 if none).
        /// </summary>
        public static void Main(string[] args)
        {
            Start(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:8080").WaitForShutdown();
        }

        public static WebApplication Start(string dataFile, string url)
        {
            WebApplication app = WebApplication.Create();
            app.Urls.Add(url);
            // The newest figure as "H:mm,usage,capacity", or an empty body when there is none.
            app.MapGet("/quick.txt", () =>
            {
                Figure last = Read(dataFile).LastOrDefault();
                return last == null ? "" : string.Format(CultureInfo.InvariantCulture, "{0:H:mm},{1},{2}", last.Time, last.Usage, last.Capacity);
            });
            // That day's figures on the hour, oldest first, with entryfor in UTC.
            app.MapGet("/{year:int}/{month:int}/{day:int}.json", (int year, int month, int day) =>
                Results.Json(Read(dataFile)
                    .Where(f => f.Time.Date == new DateTime(year, month, day) && f.Time.Minute == 0)
                    .OrderBy(f => f.Time)
                    .Select(f => new
                    {
                        entryfor = f.Time.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                        usage = f.Usage,
                        capacity = f.Capacity,
                        saving = f.Saving
                    })));
            app.Start();
            return app;
        }

        private static IEnumerable<Figure> Read(string dataFile)
        {
            return File.ReadAllLines(dataFile)
                .Where(line => line.Trim() != "")
                .Select(line => line.Split(','))
                .Select(f => new Figure(DateTime.ParseExact(f[0].Trim(), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                    int.Parse(f[1]), int.Parse(f[2]), bool.Parse(f[3])))
                .ToList();
        }
    }
}
