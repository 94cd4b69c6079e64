/*
 * Registers LitJson conversions so ObjectId values are written as their string form and read back
 * from strings. The module initializer attribute runs registration when the module loads, so no
 * explicit call is needed.
 */
using MongoDB.Bson;
using MongoDB.Bson.IO;


namespace LitJson
{
    class CustomConvert
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            JsonMapper.RegisterExporter<ObjectId>((id, writer) => writer.Write(ToString(id)));
            JsonMapper.RegisterImporter<string, ObjectId>(ToObjectId);
        }

        internal static ObjectId ToObjectId(string value)
        {
            ObjectId objectId;
            // TryParse's result is ignored, so text that fails to parse yields the default
            // ObjectId rather than an exception.
            ObjectId.TryParse(value, out objectId);
            return objectId;
        }

        internal static string ToString(ObjectId objectid)
        {
            return objectid.ToString();
        }
    }
}
