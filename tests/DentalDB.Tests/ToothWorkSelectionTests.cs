/*
 * Tests the tooth work dialog's logic against the work parameter database named in the settings.
 * The first test covers dependent parameter values, building a ToothWork from chosen values, and
 * saving them as practice defaults. The second covers tooth ranges along the arch, bridges formed
 * by mesial connectors, and bridges splitting when materials differ.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DentalDB.Base.WorkParameters.DAO;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.MaterialParameters;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.DentalObjects.Utils;
using DentalDB.ToothWorkSelection;
using DentalDB.ToothWorkSelection.Controllers;
using Xunit;

namespace DentalDB.Tests
{
    public class ToothWorkSelectionTests
    {
        [Fact]
        public void DialogBuildsTheWorkAndThePracticeDefaultsWithDependentValuesOfTheChosenValueAndChecksUnsetProperties()
        {
            // Loads the whole database file into memory. Crown with Zirconia must have exactly one
            // textual parameter with one dependent parameter, and exactly one material parameter.
            DAOFactory factory = DAOFactory.FromContent(File.ReadAllBytes(Config.ApplicationSettings.WorkParamsDB));
            WorkDefinition wd = factory.WorkTypeDAO.GetItem("Crown").GetWorkDefinition("Zirconia");
            TextualWorkTypeParameter margin = wd.GetTextualParams(false).Single();
            string angle = margin.Parameter.DependentParameterList.Single().UniqueId;
            var kept = new Dictionary<string, string> { { angle, "45" } };

            // With Chamfer the kept angle 45 is returned. With Shoulder the angle becomes 90
            // although 45 was kept.
            Assert.Equal("45", ToothWorkParamsController.GetDependentParameterValues(margin.Parameter, margin.FindValueById("Chamfer"), kept)[angle]);
            IDictionary<string, string> shoulder = ToothWorkParamsController.GetDependentParameterValues(margin.Parameter, margin.FindValueById("Shoulder"), kept);
            Assert.Equal("90", shoulder[angle]);

            MaterialParameter shade = wd.Material.MaterialParameters.Single();
            // The ToothWork passed in carries the mesial connector, which the created work keeps.
            // Numeric, textual and material choices come as separate collections.
            ToothWork tw = ToothWorkParamsController.CreateToothWork("11", wd, new ToothWork { ToothId = "11", MesialConnector = true },
                new Dictionary<string, double?> { { "CementGap", 0.07 } },
                new[] { Tuple.Create(margin, margin.FindValueById("Shoulder"), shoulder) },
                new Dictionary<MaterialParameter, TextualMaterialParameterValue> { { shade, shade.FindValueById("A3") } });
            Assert.Equal("Crown", tw.WorkTypeString);
            Assert.Equal("Zirconia", tw.MaterialString);
            Assert.True(tw.MesialConnector);
            Assert.Equal("90", tw.GetTextualParameter("Margin").DependentParameterList.Single(d => d.DependentParameterString == angle).DependentParamValueString);
            Assert.Equal("A3", tw.MaterialParameterList.OfType<ValuedTextualMaterialParameter>().Single().ValueString);

            var existing = new CustomWorkDefinition();
            existing.ParamList.Add(new NumericToothWorkParameter { ParameterString = "CementGap", Value = 0.1 });
            // The existing definition is updated in place and returned. Its CementGap 0.1 becomes
            // the work's 0.07, and its Margin reads Shoulder.
            CustomWorkDefinition defaults = ToothWorkParamsController.ToPracticeDefaults(existing, null, wd, tw);
            Assert.Same(existing, defaults);
            Assert.Equal("Crown", defaults.WorkTypeString);
            Assert.Equal(0.07, ((NumericToothWorkParameter)CustomWorkDefinition.FindNumericParameter("CementGap", defaults.ParamList)).Value);
            Assert.Equal("Shoulder", ((TextualToothWorkParameter)CustomWorkDefinition.FindTextualParameter("Margin", defaults.ParamList)).ValueString);

            Assert.True(ToothWorkParamsController.HasUnsetMaterialProperty(wd.Material, new[] { shade.FindValueById("A1") }, "A1", "Glaze"));
            Assert.False(ToothWorkParamsController.HasUnsetMaterialProperty(wd.Material, new[] { shade.FindValueById("A1") }, "A1", "nia"));
            Assert.False(ToothWorkParamsController.HasUnsetMaterialProperty(wd.Material, new[] { shade.FindValueById("A2") }, "A1", null));
        }

        [Fact]
        public void RangesFollowTheArchAndBridgesLoseTheirConnectorsWhenMaterialsDiffer()
        {
            // Ranges follow the arch, crossing the midline between 11 and 21 or between 31 and 41.
            // A range from an upper to a lower tooth gives only its two ends.
            Assert.Equal(new[] { "13", "12", "11", "21", "22" }, Jaw.TeethRange("13", "22"));
            Assert.Equal(new[] { "32", "31", "41" }, Jaw.TeethRange("32", "41"));
            Assert.Equal(new[] { "13", "43" }, Jaw.TeethRange("13", "43"));

            var treatment = new Treatment();
            foreach (string id in new[] { "12", "11", "21", "15" })
            {
                // 12 and 11 have mesial connectors linking them toward 21, so 12, 11 and 21 form
                // one bridge. 15 has no connector and stays loose.
                treatment.AddToothWork(new ToothWork { ToothId = id, WorkTypeString = "Crown", MaterialString = "Zirconia", MesialConnector = id == "12" || id == "11" });
            }
            // The bridge is found from 21, whose own connector flag is false.
            ToothBridge bridge = treatment.GetTeethInBridge("21", false);
            Assert.Equal(new[] { "12", "11", "21" }, bridge.ToothIdList);
            Assert.Equal("15", treatment.GetLooseTeeth().Single().ToothId);
            Assert.Null(treatment.GetTeethInBridge("15", false));

            // With 11's connector cleared but one material in the bridge, 21 still counts as
            // bridged after processing.
            treatment.GetToothWork("11").MesialConnector = false;
            BridgeHelper.ProceedConnectorsInBridge(bridge);
            Assert.True(treatment.IsToothInBridge("21"));
            treatment.GetToothWork("21").MaterialString = "PMMA";
            // A different material on 21 makes processing drop the bridge's connectors.
            BridgeHelper.ProceedConnectorsInBridge(bridge);
            Assert.False(treatment.IsToothInBridge("11"));
            // All four teeth are now loose, since 12's connector went too, not just the links
            // around 21.
            Assert.Equal(4, treatment.GetLooseTeeth().Count());
        }
    }
}
