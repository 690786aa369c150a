// Stand-in for the data classes of the unpublished SLib library: a record with an Id and a description.
namespace SLib.TDData.Core
{
    public class BaseClass
    {
        public long? Id { get; set; }
        public string Description { get; set; }
    }
}
