/*
 * Groups named variables for a multi-variable histogram. The Vars getter returns a new array
 * sorted by each Var element's index attribute, while the setter stores the order it is given.
 */
using System.Linq;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    public class MultiHisto
    {
        private MultiHistoVar[] _vars;

        [XmlElement("Var")]
        public MultiHistoVar[] Vars
        {
            get
            {
                return _vars.OrderBy(x => x.Index).ToArray();
            }
            set
            {
                _vars = value;
            }
        }
    }

    public class MultiHistoVar
    {
        [XmlAttribute("index")]
        public int Index { get; set; }
        [XmlText]
        public string Name { get; set; }
    }
}
