/*
 * Shared static settings: a buffer size and Type.Missing, the placeholder for omitted arguments.
 */
using System;

namespace DsUploadUtil.Conf
{
    public class UploadConfig
    {
        public static int BufferSize = 32768;
        public static object Missing = Type.Missing;
    }
}
