/*
 * Holds one adapter choice: the display name and the drawable resource name used for its picture.
 */
namespace FendeVan.Adapters
{
    public class DlaChooserInfo
    {
        public DlaChooserInfo(string name, string imageName)
        {
            Name = name;
            ImageName = imageName;
        }

        public string Name { get; set; }

        public string ImageName { get; set; }
    }
}
