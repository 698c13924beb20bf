/*
 * Maps each UI language to a culture name: Portuguese to pt-BR, English to en-US and Spanish to
 * the Argentine es-AR. Any other value throws, so a new language needs a case here.
 */
using Salamandra.Engine.Domain.Enums;
using System;

namespace Salamandra.Engine.Extensions
{
    public static class ViewLanguageExtensions
    {
        public static string ViewLanguageToCultureName(this ViewLanguage input)
        {
            switch (input)
            {
                case ViewLanguage.Portuguese:
                    return "pt-BR";
                case ViewLanguage.English:
                    return "en-US";
                case ViewLanguage.Spanish:
                    return "es-AR";
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
