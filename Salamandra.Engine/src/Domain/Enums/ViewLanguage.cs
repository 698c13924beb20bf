namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// Language of the views. Portuguese/pt_BR and English/en are one value each under the two names
/// the code uses.
/// </summary>
public enum ViewLanguage
{
    Portuguese,
    pt_BR = Portuguese,
    English,
    en = English,
    Spanish
}
