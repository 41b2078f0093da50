// Stand-in for the Xamarin.Essentials package: record of what the app asked the phone to do
// (Launcher, Share, Email, PhoneDialer, MediaPicker). Not part of the Essentials API.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class Host_Log
    {
        private const int Keep = 200;

        /// <summary>The last requests, oldest first, e.g. "Launcher: open https://…". Lock on it to read while the app runs.</summary>
        public static readonly List<string> Lines = new List<string>();

        /// <summary>Prints the line on the console and keeps it in Lines.</summary>
        internal static void Write(string line)
        {
            Console.WriteLine(line);
            lock (Lines)
            {
                Lines.Add(line);
                if (Lines.Count > Keep)
                {
                    Lines.RemoveRange(0, Lines.Count - Keep);
                }
            }
        }
    }
}
