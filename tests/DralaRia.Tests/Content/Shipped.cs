using System;
using System.IO;

namespace DralaRia.Tests.Content
{
    /// <summary>The content files the game ships, under 008_DralaRiaGame/Resources/ZenvovanContent.</summary>
    static class Shipped
    {
        public static string Text(string name)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "008_DralaRiaGame"))) dir = dir.Parent;
            return File.ReadAllText(Path.Combine(dir.FullName, "008_DralaRiaGame", "Resources", "ZenvovanContent", name + ".json"));
        }
    }
}
