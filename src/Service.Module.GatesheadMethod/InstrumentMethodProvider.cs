/*
 * Answers questions about the method templates installed in the method store, and matches template
 * lists against the inserted cards. GetMethodTree, the default-method lookup and validation read
 * the store on each call. MatchLatestTemplates instead takes a list from elsewhere, such as a
 * server index or a zip, and pairs it with the cards reported by the card info. The default lookup
 * and the matching both pick a template through Latest, which gives the highest version of one
 * card type.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.Xcalibur.Common.Models.GatesheadConfiguration;
using Brimerel.Xcalibur.Common.Models.GhMethodDownload.Model;
using Brimerel.Xcalibur.Service.DataAccess;
using Brimerel.Xcalibur.Service.Module.ViExtension.Clients;

namespace Brimerel.Xcalibur.Service.Module.GatesheadMethod
{
    public class InstrumentMethodProvider : IInstrumentMethodProvider
    {
        private readonly MethodStore _methodStore;
        private readonly IGhCardsInfo _ghCardsInfo;

        public InstrumentMethodProvider(MethodStore methodStore, IGhCardsInfo ghCardsInfo)
        {
            _methodStore = methodStore;
            _ghCardsInfo = ghCardsInfo;
        }

        public MethodTreeResponse GetMethodTree(ModeSelection selection)
        {
            // Card types with no installed template are absent from the result; for templates A
            // (X, v1), B (X, v2) and C (Y, v1) with X selected, the result maps X to [A, B].
            return new MethodTreeResponse
            {
                Methods = _methodStore.GetTemplates()
                    .Where(t => selection.CardTypes.Contains(t.CardType))
                    .GroupBy(t => t.CardType)
                    .ToDictionary(g => g.Key, g => g.Select(t => t.Name).ToArray())
            };
        }

        public DefaultMethodResponse GetDefaultMethodForMethodTreeResponse(DefaultMethodSelection selection)
        {
            var latest = Latest(_methodStore.GetTemplates(), selection.CardType);
            // When no template of the card type is installed, Method is null and Version is 0.
            return new DefaultMethodResponse
                { CardType = selection.CardType, Method = latest?.Name, Version = latest?.Version ?? 0 };
        }

        public DefaultMethodValidationResponse ValidateDefaultMethod(string[] methods)
        {
            // Except is a set difference, so a name listed twice is reported once; a null list
            // counts as empty.
            var invalidMethods = (methods ?? new string[0])
                .Except(_methodStore.GetTemplates().Select(t => t.Name)).ToArray();
            // A null or empty list is never valid; for null, methods?.Length > 0 is false.
            return new DefaultMethodValidationResponse
                { IsValid = methods?.Length > 0 && invalidMethods.Length == 0, InvalidMethods = invalidMethods };
        }

        /// <summary>
        /// Matches each inserted card to the template of the highest version of its card type.
        /// </summary>
        public Dictionary<string, GhMatchedMethodTemplate> MatchLatestTemplates(List<GhMatchedMethodTemplate> templates)
        {
            var matched = new Dictionary<string, GhMatchedMethodTemplate>();
            // Only inserted cards take part, and the key is the card's location; a card whose type
            // has no template in the list gets no entry.
            foreach (var card in _ghCardsInfo.GetAllCardDetails().Values.Where(c => c.Status.IsCardInserted))
            {
                var latest = Latest(templates, card.CardType);
                if (latest != null)
                {
                    matched[card.Status.Location] = new GhMatchedMethodTemplate
                    {
                        Location = card.Status.Location, Name = latest.Name, CardType = latest.CardType,
                        Version = latest.Version, File = latest.File
                    };
                }
            }

            return matched;
        }

        /// <summary>
        /// OrderByDescending is stable, so among templates of equal highest version the one earlier
        /// in the list wins; the result is null when no template has the card type.
        /// </summary>
        private static GhMatchedMethodTemplate Latest(List<GhMatchedMethodTemplate> templates, string cardType) =>
            templates.Where(t => t.CardType == cardType).OrderByDescending(t => t.Version).FirstOrDefault();
    }
}
