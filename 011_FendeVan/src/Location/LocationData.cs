/*
 * The tech service contacts, read from the app asset TechService/contacts.json.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace MIVOTO.Mobile.Location
{
    public static class LocationData
    {
        /// <summary>
        /// The contacts of the region that holds the state; all contacts when the state is null or
        /// in no region.
        /// </summary>
        public static List<TechServiceContact> GetTechServiceCards(string state)
        {
            List<TechServiceContact> contacts;
            using (var reader = new StreamReader(Android.App.Application.Context.Assets.Open("TechService/contacts.json")))
            {
                contacts = JsonConvert.DeserializeObject<List<TechServiceContact>>(reader.ReadToEnd());
            }

            var regional = contacts.Where(x => x.Region.States.Contains(state)).ToList();
            return regional.Any() ? regional : contacts;
        }
    }

    public class TechServiceContact
    {
        public TechServiceRegion Region { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string EmailAddress { get; set; }
    }

    /// <summary>
    /// A service region and the states or provinces it covers.
    /// </summary>
    public class TechServiceRegion
    {
        public string Name { get; set; }
        public List<string> States { get; set; } = new List<string>();
    }
}
