using System;
using System.ClientModel.Primitives;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Configuration;

namespace OpenAI.Decisions;

/// <summary> Options to configure a <see cref="DecisionsClient"/>. </summary>
[Experimental("OPENAI001")]
public class DecisionsClientOptions : ClientPipelineOptions
{
    private Uri _endpoint;
    private string _organizationId;
    private string _projectId;
    private string _userAgentApplicationId;

    /// <summary>
    /// Rest endpoint.
    /// </summary>
    public Uri Endpoint
    {
        get => _endpoint;
        set
        {
            // Each setter throws once the options have been frozen, which happens when a client
            // takes them; set everything before constructing the client.
            AssertNotFrozen();
            _endpoint = value;
        }
    }

    /// <summary> The organization that requests are attributed to. </summary>
    public string OrganizationId
    {
        get => _organizationId;
        set
        {
            AssertNotFrozen();
            _organizationId = value;
        }
    }

    /// <summary> The project that requests are attributed to. </summary>
    public string ProjectId
    {
        get => _projectId;
        set
        {
            AssertNotFrozen();
            _projectId = value;
        }
    }

    /// <summary> An application id added to the user agent of requests. </summary>
    public string UserAgentApplicationId
    {
        get => _userAgentApplicationId;
        set
        {
            AssertNotFrozen();
            _userAgentApplicationId = value;
        }
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsClientOptions"/>. </summary>
    public DecisionsClientOptions()
    {
    }

    [Experimental("SCME0002")]
    internal DecisionsClientOptions(IConfigurationSection section) : base(section)
    {
        // A missing or relative Endpoint value is ignored silently and the default endpoint is
        // kept.
        if (Uri.TryCreate(section["Endpoint"], UriKind.Absolute, out Uri? endpointValue))
        {
            Endpoint = endpointValue;
        }

        // A null check only: an empty string from configuration is still applied as the
        // organization id.
        string organizationId = section["OrganizationId"];
        if (organizationId != null)
        {
            OrganizationId = organizationId;
        }

        string projectId = section["ProjectId"];
        if (projectId != null)
        {
            ProjectId = projectId;
        }

        string userAgentApplicationId = section["UserAgentApplicationId"];
        if (userAgentApplicationId != null)
        {
            UserAgentApplicationId = userAgentApplicationId;
        }
    }
}
