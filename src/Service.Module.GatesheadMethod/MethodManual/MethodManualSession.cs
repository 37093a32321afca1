/*
 * Installs method templates from a local zip in two steps. GetMatchedLatestTemplates reads the
 * zip's index.json, matches it to the inserted cards and remembers the zip's path.
 * StartLatestTemplatesUpdate then reopens that remembered zip and installs each selected template
 * from it. The second call needs the first, and it uses the path from the latest first call.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Brimerel.Xcalibur.Common.Models.GhMethodDownload.Model;
using Brimerel.Xcalibur.Service.DataAccess;

namespace Brimerel.Xcalibur.Service.Module.GatesheadMethod.MethodManual
{
    public class MethodManualSession : IMethodManualSession
    {
        private readonly InstrumentMethodProvider _methodProvider;
        private readonly MethodStore _methodStore;
        private string _zipFileName;

        public MethodManualSession(InstrumentMethodProvider methodProvider, MethodStore methodStore)
        {
            _methodProvider = methodProvider;
            _methodStore = methodStore;
        }

        public Task<Dictionary<string, GhMatchedMethodTemplate>> GetMatchedLatestTemplates(string zipFileName)
        {
            using (var zip = ZipFile.OpenRead(zipFileName))
            using (var index = new StreamReader(zip.GetEntry("index.json").Open()))
            {
                var templates = JsonConvert.DeserializeObject<List<GhMatchedMethodTemplate>>(index.ReadToEnd());
                // The path is set only after index.json is read and parsed, so a failed read keeps
                // the earlier path.
                _zipFileName = zipFileName;
                return Task.FromResult(_methodProvider.MatchLatestTemplates(templates));
            }
        }

        public Task StartLatestTemplatesUpdate(Dictionary<string, GhMatchedMethodTemplate> selectedPairs)
        {
            using (var zip = ZipFile.OpenRead(_zipFileName))
            {
                // The installs run one after another before the task returns; if one fails, the
                // templates before it stay installed.
                foreach (var template in selectedPairs.Values)
                {
                    using (var entry = zip.GetEntry(template.File).Open())
                    using (var content = new MemoryStream())
                    {
                        entry.CopyTo(content);
                        _methodStore.Install(template, content.ToArray());
                    }
                }
            }

            return Task.CompletedTask;
        }
    }
}
