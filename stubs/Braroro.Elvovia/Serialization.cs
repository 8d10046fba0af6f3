// Stand-in for the maker's serialization library, over System.Text.Json.
using System.Text.Json;

namespace Braroro.Elvovia.Libs.Serialization;

public interface IJsonSerializer
{
    string Serialize(object value);
}

public class DefaultJsonSerializer : IJsonSerializer
{
    public string Serialize(object value) => JsonSerializer.Serialize(value, value.GetType());
}
