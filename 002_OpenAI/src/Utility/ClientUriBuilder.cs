using System;
using System.Text;

namespace OpenAI;

/// <summary> Builds a request URI from the client's endpoint, keeping any base path it has. </summary>
internal class ClientUriBuilder
{
    private UriBuilder? _uriBuilder;
    private readonly StringBuilder _path = new StringBuilder();

    public void Reset(Uri uri)
    {
        _uriBuilder = new UriBuilder(uri);
        _path.Clear().Append(_uriBuilder.Path);
    }

    /// <summary> Appends to the path, with one "/" where the two parts meet. </summary>
    public void AppendPath(string value, bool escape)
    {
        if (escape)
        {
            value = Uri.EscapeDataString(value);
        }
        if (_path.Length > 0 && _path[_path.Length - 1] == '/' && value.StartsWith('/'))
        {
            value = value.Substring(1);
        }
        _path.Append(value);
    }

    public Uri ToUri()
    {
        _uriBuilder!.Path = _path.ToString();
        return _uriBuilder.Uri;
    }
}
