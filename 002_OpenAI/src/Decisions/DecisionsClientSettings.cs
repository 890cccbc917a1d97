using System.ClientModel.Primitives;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Configuration;

namespace OpenAI.Decisions;

/// <summary> Settings to configure the decisions client. </summary>
[Experimental("SCME0002")]
public sealed class DecisionsClientSettings : ClientSettings
{
    /// <summary> Gets or sets client general options. </summary>
    public DecisionsClientOptions? Options { get; set; }

    /// <inheritdoc/>
    protected override void BindCore(IConfigurationSection section)
    {
        var optionsSection = section.GetSection("Options");
        // Options set in code win over configuration; the Options section binds only when none
        // were assigned and the section exists.
        if (optionsSection.Exists() && Options == null)
        {
            Options = new DecisionsClientOptions(optionsSection);
        }
    }
}
