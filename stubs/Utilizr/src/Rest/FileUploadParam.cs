// Stand-in for Utilizr.Rest.FileUploadParam (the maker's REST library): one file part of a multipart form.
namespace Utilizr.Rest
{
    public class FileUploadParam
    {
        public FileUploadParam(byte[] file, string fileName, string contentType)
        {
            File = file;
            FileName = fileName;
            ContentType = contentType;
        }

        public byte[] File { get; }

        public string FileName { get; }

        public string ContentType { get; }
    }
}
