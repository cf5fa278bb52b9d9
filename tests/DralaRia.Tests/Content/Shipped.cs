/*
 * Finds the repository folder by walking up from the test binary's directory until one holds
 * DralaRia.Game, then reads the named content JSON from that folder's resources.
 */
using System;
using System.IO;

namespace DralaRia.Tests.Content
{
    /// <summary>The content files the game ships, under DralaRia.Game/Resources/ZenvovanContent.</summary>
    static class Shipped
    {
        public static string Text(string name)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "DralaRia.Game"))) dir = dir.Parent;
            return File.ReadAllText(Path.Combine(dir.FullName, "DralaRia.Game", "Resources", "ZenvovanContent", name + ".json"));
        }
    }
}
