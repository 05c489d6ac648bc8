/*
 * Compresses and decompresses GZip data in memory with SharpZipLib, with string variants that use
 * UTF-8. Every decompress call ends in the stream-based method, and every compress call ends in
 * the byte-array method.
 */
using UnityEngine;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using System.Text;

namespace QuateVia.compression
{
    public class GZipTool
    {
        public GZipTool()
        {

        }

        public static byte[] UncompressBytesGZip( MemoryStream dataIn )
        {
            MemoryStream dataOut;

            using( var inputStream = new GZipInputStream( dataIn ) )
            {
                using( dataOut = new MemoryStream() )
                {
                    // Copies in 4096-byte chunks until Read returns 0 at the end of the data.
                    byte[] buffer = new byte[4096];
                    int bytesInput;
                    while( (bytesInput = inputStream.Read( buffer, 0, buffer.Length )) > 0 )
                        dataOut.Write( buffer, 0, bytesInput );
                }
            }

            // MemoryStream.ToArray still works after the stream is disposed, so the bytes can be
            // read here, outside the using blocks.
            byte[] outBytesNoGzip = dataOut.ToArray();

            return outBytesNoGzip;
        }

        public static byte[] UncompressBytesGZip( byte[] data )
        {
            using( MemoryStream inputMS = new MemoryStream( data, 0, data.Length ) )
            {
                return UncompressBytesGZip( inputMS );
            }
        }

        public static string UncompressStringGZip( byte[] bs )
        {
            byte[] inBytes = UncompressBytesGZip( bs );
            return Encoding.UTF8.GetString( inBytes );
        }

        public static byte[] CompressGZip( string value )
        {
            byte[] inBytes = Encoding.UTF8.GetBytes( value );
            return CompressGZip( inBytes );
        }

        public static byte[] CompressGZip( byte[] bytes )
        {
            MemoryStream output;

            using( output = new MemoryStream() )
            {
                using( var gzipStream = new GZipOutputStream( output ) )
                {
                    gzipStream.Write( bytes, 0, bytes.Length );
                }
            }

            // Disposing the GZip stream writes its trailer, so the result is read only afterward
            // to get the complete data.
            return output.ToArray();
        }
    }
}
