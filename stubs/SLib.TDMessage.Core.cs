// Stand-in for the message types of the unpublished SLib library.
namespace SLib.TDMessage.Core
{
    public enum MessageSerializerEnum
    {
        Json
    }
}
