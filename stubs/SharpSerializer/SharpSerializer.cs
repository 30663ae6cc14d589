// Stand-in for SharpSerializer (Polenter.Serialization): writes an object graph to a stream or a file and
// reads it back, by Newtonsoft.Json in SharpSerializer's rules: public instance properties that have a
// public getter and setter (no indexers, none marked [ExcludeFromSerialization]); structs without such
// properties by their public fields (Vector2/3, Color, ...). Type names are kept wherever the value's type
// is not the declared one (the root included), so polymorphic values come back whole; objects met twice
// are written once and referenced. The format is indented JSON (see SharpSerializerJson for the details).
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Polenter.Serialization
{
    public sealed class SharpSerializer
    {
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

        public void Serialize(object data, Stream stream)
        {
            using (var textWriter = new StreamWriter(stream, Utf8, 4096, leaveOpen: true))
            using (var jsonWriter = new JsonTextWriter(textWriter))
            {
                jsonWriter.CloseOutput = false;
                SharpSerializerJson.CreateSerializer().Serialize(jsonWriter, data, typeof(object));
                jsonWriter.Flush();
            }
        }

        public void Serialize(object data, string filename)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(filename));
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            using (var stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                Serialize(data, stream);
            }
        }

        public object Deserialize(Stream stream)
        {
            using (var textReader = new StreamReader(stream, Utf8, true, 4096, leaveOpen: true))
            using (var jsonReader = new JsonTextReader(textReader))
            {
                jsonReader.CloseInput = false;
                return SharpSerializerJson.CreateSerializer().Deserialize(jsonReader, typeof(object));
            }
        }

        public object Deserialize(string filename)
        {
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                return Deserialize(stream);
            }
        }
    }
}
