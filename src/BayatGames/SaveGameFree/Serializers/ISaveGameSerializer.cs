/*
 * Writes and reads objects of any type through a stream, using a caller-supplied text encoding.
 */
using System.IO;
using System.Text;

namespace BayatGames.SaveGameFree.Serializers
{
    public interface ISaveGameSerializer
    {
        void Serialize<T>(T obj, Stream stream, Encoding encoding);
        T Deserialize<T>(Stream stream, Encoding encoding);
    }
}
