/*
 * Checks ProtocolManager's lookups against small JSON fixtures that the constructor writes into a
 * fresh temporary folder. All five services are given that one folder, so the manager sees only
 * the rows written here. xUnit builds a new instance for each test, so every test gets its own
 * folder, and Dispose deletes it afterwards.
 */
using BELROREL.DIOS.Api.Modality.Protocol;
using BELROREL.DIOS.Infrastructure.Model.Communication;
using BELROREL.DIOS.Modules.ImageView.Model;
using System;
using System.Collections.Generic;
using Xunit;

namespace ImageView.Tests
{
    public class ProtocolManagerTests : IDisposable
    {
        private readonly TempFolder _folder = new TempFolder();
        private readonly ProtocolManager _protocolManager;

        public ProtocolManagerTests()
        {
            // The two CHEST rows in G1 differ only by category, so a lookup needs the category to
            // single one out; HAND has one row.
            _folder.Write("Procedures.json", @"[
  { ""ProcedureCode"": ""CHEST"", ""UserGroupID"": ""G1"", ""ProcedureCategory"": ""DX"", ""Modality"": ""DirectRadiography"", ""Order"": 1 },
  { ""ProcedureCode"": ""CHEST"", ""UserGroupID"": ""G1"", ""ProcedureCategory"": ""CR"", ""Modality"": ""Rf"", ""Order"": 2 },
  { ""ProcedureCode"": ""HAND"", ""UserGroupID"": ""G1"", ""ProcedureCategory"": ""DX"", ""Modality"": ""DirectRadiography"", ""Order"": 3 }
]");
            // V1 has two G1 rows, PA before AP, and one G2 row, LAT.
            _folder.Write("ProcedureViews.json", @"[
  { ""ViewID"": ""V1"", ""UserGroupID"": ""G1"", ""ViewPosition"": ""PA"" },
  { ""ViewID"": ""V1"", ""UserGroupID"": ""G1"", ""ViewPosition"": ""AP"" },
  { ""ViewID"": ""V1"", ""UserGroupID"": ""G2"", ""ViewPosition"": ""LAT"" }
]");
            _folder.Write("BodyParts.json", @"[ { ""BodyPartID"": ""CHEST"", ""Order"": 4 } ]");
            _protocolManager = new ProtocolManager(new BodyPartService(_folder.Path), new PatientTypeService(_folder.Path),
                new PatientTypeConfigService(_folder.Path), new ProcedureService(_folder.Path), new ProcedureViewService(_folder.Path));
        }

        public void Dispose()
        {
            _folder.Dispose();
        }

        [Fact]
        public void GetProcedureGivesAProcedureOnlyWhenExactlyOneMatches()
        {
            // With category CR only the second CHEST row matches, and its Modality is Rf.
            Assert.Equal("Rf", _protocolManager.GetProcedure("CHEST", "G1", "CR").Modality);
            // Without a category both CHEST procedures match, so there is no single answer.
            Assert.Null(_protocolManager.GetProcedure("CHEST", "G1", null));
            // An empty category still finds the single HAND row (Order 3), so "" does not filter
            // on its DX category.
            Assert.Equal(3, _protocolManager.GetProcedure("HAND", "G1", "").Order);
            // No procedure belongs to G2, so zero matches gives null, as two matches do.
            Assert.Null(_protocolManager.GetProcedure("HAND", "G2", null));
        }

        [Fact]
        public void GetProcedureViewGivesTheFirstMatchForViewAndGroupOrNull()
        {
            // Both G1 rows match, and the first one, PA, is returned rather than AP.
            Assert.Equal("PA", _protocolManager.GetProcedureView("V1", "G1").ViewPosition);
            Assert.Equal("LAT", _protocolManager.GetProcedureView("V1", "G2").ViewPosition);
            Assert.Null(_protocolManager.GetProcedureView("V9", "G1"));
        }

        [Fact]
        public void BodyPartsAndProceduresAreLookedUpThroughTheirServices()
        {
            // Only ProcedureCode is constrained, so both CHEST rows match whatever their group or
            // category.
            var criteria = new Criteria { QueryCriterias = new List<QueryCriteria> { new QueryCriteria { Field = "ProcedureCode", QueryOperator = QueryOperator.EqualTo, FieldValue = "CHEST" } } };

            Assert.Equal(4, _protocolManager.GetBodyPart("CHEST").Order);
            Assert.Null(_protocolManager.GetBodyPart("KNEE"));
            // The two CHEST rows match and HAND does not, giving 2.
            Assert.Equal(2, _protocolManager.GetProcedures(criteria).Count);
        }
    }
}
