/*
 * Data contracts for a serialized matrix: MatrixMeta wraps MatrixMembers, which pairs a
 * MatrixStructure of x and y value lists with a jagged string grid, each under lowercase member
 * names.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;

#endregion

namespace EvriRen.Modules.LanraVexNews.Events
{
    [DataContract]
    public class MatrixMeta
    {
        public MatrixMeta(MatrixMembers members)
        {
            Members = members;
        }

        [DataMember(Name = "members")]
        public MatrixMembers Members { get; set; }
    }

    [DataContract]
    public class MatrixMembers
    {
        [DataMember(Name = "structure")]
        public MatrixStructure Structure { get; set; }

        /// <summary>
        /// As a jagged array, rows may differ in length, and nothing here ties their sizes to the
        /// Structure lists.
        /// </summary>
        [DataMember(Name = "matrix")]
        public string[][] Matrix { get; set; }
    }

    [DataContract]
    public class MatrixStructure
    {
        [DataMember(Name = "x")]
        public List<xValue> x { get; set; }

        [DataMember(Name = "y")]
        public List<yValue> y { get; set; }
    }
}
