/*
 * Round-trips a ProcessParameterData through Json.NET. Five numbered Sample entries are read into
 * the nested __Number__ properties and written back with the same values, alongside the top-level
 * string fields.
 */
using BELROREL.DIOS.Modules.ImageView.ImageProcess;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ImageView.Tests
{
    public class ProcessParameterDataTests
    {
        [Fact]
        public void NumberedSampleKeysReadIntoTheNestedObjectsAndWriteBackUnchanged()
        {
            var json = new JObject
            {
                ["FunctionName"] = "Balance",
                ["VOILUTFunction"] = "SIGMOID",
                ["WLShift"] = 3,
                ["RSymphony_InPin_2"] = new JObject { ["Dimension"] = 5, ["Sample"] = new JObject() }
            };
            // The keys run from __Number__0 to __Number__4, and entry i is named Pi with value i +
            // 0.5, so __Number__3 holds 3.5.
            for (int i = 0; i < 5; i++)
                json["RSymphony_InPin_2"]["Sample"]["__Number__" + i] = new JObject { ["Name"] = "P" + i, ["Value"] = i + 0.5 };

            var data = JsonConvert.DeserializeObject<ProcessParameterData>(json.ToString());

            Assert.Equal("Balance", data.FunctionName);
            Assert.Equal(3.5, data.RSymphony_InPin_2.Sample.__Number__3.Value);
            Assert.Equal("P4", data.RSymphony_InPin_2.Sample.__Number__4.Name);
            // Parsing the output again lets the checks go by JSON key rather than by property.
            var written = JObject.Parse(JsonConvert.SerializeObject(data));
            for (int i = 0; i < 5; i++)
                Assert.Equal(i + 0.5, (double)written["RSymphony_InPin_2"]["Sample"]["__Number__" + i]["Value"]);
            Assert.Equal("SIGMOID", (string)written["VOILUTFunction"]);
        }
    }
}
