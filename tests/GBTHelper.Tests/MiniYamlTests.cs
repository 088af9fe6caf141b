/*
 * Checks that MiniYaml.Parse turns indented YAML into a Dictionary<string, object> of lists and
 * maps with string scalars.
 */
using System.Collections.Generic;
using GBTHelper.Rules;
using Xunit;

namespace GBTHelper.Tests
{
    public class MiniYamlTests
    {
        [Fact]
        public void ParsesNestedMapsListsAndScalars()
        {
            // The input has a comment line, CRLF line ends, two-space indents and a list of maps.
            var root = MiniYaml.Parse("# 规则\r\nrules:\r\n  - id: modal_word\r\n    severity: error\r\nlists:\r\n  modal:\r\n    - 必须\r\n    - 应\r\n");
            var rules = Assert.IsType<List<object>>(root["rules"]);
            var rule = Assert.IsType<Dictionary<string, object>>(rules[0]);
            Assert.Equal("modal_word", rule["id"]);
            Assert.Equal("error", rule["severity"]);
            var modal = Assert.IsType<List<object>>(((Dictionary<string, object>)root["lists"])["modal"]);
            Assert.Equal(new object[] { "必须", "应" }, modal.ToArray());
        }
    }
}
