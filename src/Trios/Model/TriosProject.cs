using System.Xml.Serialization;

namespace DentalDB.Trios.Model
{
    /// <summary>
    /// A TRIOS order file (*.3ox; a *.3oxz archive holds one with its scans), as
    /// <c>&lt;TriosProject&gt;&lt;InnerOrder&gt;&lt;RestorationOrder&gt;&lt;OrderInfo ThreeShapeOrderNo= Client=
    /// PatientFirstName= PatientLastName= Notes= /&gt;&lt;Tooth Number= Restoration= Material= /&gt;...
    /// &lt;/RestorationOrder&gt;&lt;/InnerOrder&gt;&lt;/TriosProject&gt;</c>; the scans (*.stl, *.ply, *.obj) lie beside it.
    /// </summary>
    [XmlRoot("TriosProject")]
    public class TriosProject
    {
        public TriosInnerOrder InnerOrder { get; set; }
    }
}
