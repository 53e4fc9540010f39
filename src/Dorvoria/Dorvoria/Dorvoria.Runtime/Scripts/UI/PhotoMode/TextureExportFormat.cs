/// <summary>Image file formats the photo mode saves; the lower-case name is the file extension.</summary>
public enum TextureExportFormat
{
    PNG,
    TGA,
    JPG,
    EXR,
}
