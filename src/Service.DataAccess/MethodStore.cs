using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Brimerel.Xcalibur.Common.Models.GhMethodDownload.Model;

namespace Brimerel.Xcalibur.Service.DataAccess
{
    /// <summary>
    /// The installed instrument methods: the folder Methods:Folder holds the method files and
    /// index.json, the list of their templates.
    /// </summary>
    public class MethodStore
    {
        private readonly object _lock = new object();
        private readonly string _folder;

        public MethodStore(IConfiguration configuration)
        {
            _folder = configuration["Methods:Folder"];
        }

        private string IndexPath => Path.Combine(_folder, "index.json");

        public List<GhMatchedMethodTemplate> GetTemplates()
        {
            lock (_lock)
            {
                return File.Exists(IndexPath)
                    ? JsonConvert.DeserializeObject<List<GhMatchedMethodTemplate>>(File.ReadAllText(IndexPath))
                    : new List<GhMatchedMethodTemplate>();
            }
        }

        /// <summary>
        /// Writes the method file and puts the template in place of the one of the same name and
        /// card type.
        /// </summary>
        public void Install(GhMatchedMethodTemplate template, byte[] content)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(_folder);
                File.WriteAllBytes(Path.Combine(_folder, Path.GetFileName(template.File)), content);
                var templates = GetTemplates();
                templates.RemoveAll(t => t.CardType == template.CardType && t.Name == template.Name);
                templates.Add(template);
                File.WriteAllText(IndexPath, JsonConvert.SerializeObject(templates, Formatting.Indented));
            }
        }
    }
}
