// Replacement for the MIVEREL backend server (stubs/): the seed data (groups, themes, user tags, images, news, users, votes).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiverelBackend
{
    public class Seed
    {
        public List<SeedGroup> groups = new List<SeedGroup>();
        public List<SeedCluster> clusters = new List<SeedCluster>();
        public List<SeedUserTag> userTags = new List<SeedUserTag>();
        public List<SeedImage> images = new List<SeedImage>();
        public List<SeedNews> news = new List<SeedNews>();
        public List<UserRecord> users = new List<UserRecord>();
        public List<MoodRecord> moods = new List<MoodRecord>();

        public static Seed Load(string path)
        {
            var seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(path));
            foreach (var image in seed.images)
            {
                image.image = image.image ?? DrawPng(image.color);
            }
            return seed;
        }

        /// <summary>
        /// A 32x32 PNG of the given colour with a white circle, as base64.
        /// </summary>
        static string DrawPng(string color)
        {
            using (var bitmap = new Bitmap(32, 32))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(ColorTranslator.FromHtml(color ?? "#808080"));
                graphics.FillEllipse(Brushes.White, 8, 8, 16, 16);
                bitmap.Save(stream, ImageFormat.Png);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }

    public class SeedGroup
    {
        public int id;
        public string name;
        public string token;
        public List<string> clusters = new List<string>();
        public List<int> userTags = new List<int>();
    }

    /// <summary>
    /// A theme with the fields of the app's Theme/Cluster classes plus its tags.
    /// </summary>
    public class SeedCluster
    {
        public string code;
        public string name;
        public string description;
        public List<string> tags = new List<string>();
        public float latitude;
        public float longitude;
        public long priority;
        public string access;
        public List<string> appIds;
        public int imageId;
        public int circleImageId;
        public int linkImageId;
        public string linkText;
        public string linkUrl;
        public string url;
        public string twitterUrl;
        public string dorsUrl;
        public string qrCode;
        public long created;
        public long start;
        public long end;
    }

    public class SeedUserTag
    {
        public int id;
        public string name;
        public JObject attributes;
    }

    public class SeedImage
    {
        public int id;
        public string color;
        public string image;
    }

    public class SeedNews
    {
        public string code;
        public long time;
        public string title;
    }

    public class UserRecord
    {
        public int id;
        public long created;
        public List<int> tags = new List<int>();
        public long? valid;
        public string name;
    }

    public class MoodRecord
    {
        public string clusterCode;
        public bool dorsBefore;
        public int dorsId;
        public float? latitude;
        public float? longitude;
        public int mood;
        public long timestamp;
        public int userId;
    }
}
