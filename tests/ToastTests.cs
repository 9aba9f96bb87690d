/*
 * Checks how ToastData becomes toast XML through GetToastXmlString: a full toast, escaping of
 * markup, and cutting of an overlong body line. Both sides are parsed with XElement and compared
 * by ToString, so quote style and spacing don't matter but element and attribute order do.
 */
using System.Linq;
using System.Xml.Linq;
using Quavilor.Toast;
using Xunit;

namespace Tests
{
    public class ToastTests
    {
        [Fact]
        public void ToastXmlCarriesTextImageInputAndActions()
        {
            var toast = new ToastData { LaunchArgs = "open=1", TitleText = "Kim", Scenario = ScenarioOption.IncomingCall };
            toast.BodyStrings.Add("See you at six");
            toast.Images.Add(new ToastImage { Placement = PlacementOption.AppLogoOverride, Source = "file:///icon.png" });
            toast.Input = new ToastInput { Id = "reply", Type = InputTypeOption.Text, PlaceHolderContent = "Type a reply" };
            toast.Actions.Add(new ToastAction { Content = "Send", ActionArgs = "reply", ActionType = ActivationTypeOption.Background, HintInputId = "reply" });
            toast.Actions.Add(new ToastAction { Content = "Open", ActionArgs = "open", ActionType = ActivationTypeOption.Foreground });

            // The toast element must carry activationType='background' though ToastData sets none,
            // and the input element sits inside actions ahead of the action elements.
            var expected = XElement.Parse(
                "<toast launch='open=1' activationType='background' scenario='incomingCall'>" +
                "<visual><binding template='ToastGeneric'><text>Kim</text><text>See you at six</text>" +
                "<image placement='appLogoOverride' src='file:///icon.png'/></binding></visual>" +
                "<actions><input id='reply' type='text' placeHolderContent='Type a reply'/>" +
                "<action content='Send' arguments='reply' activationType='background' hint-inputId='reply'/>" +
                "<action content='Open' arguments='open' activationType='foreground'/></actions></toast>");
            Assert.Equal(expected.ToString(), XElement.Parse(toast.GetToastXmlString()).ToString());
        }

        [Fact]
        public void MarkupInTextAndArgumentsIsEscaped()
        {
            var toast = new ToastData { TitleText = "<b>Tea & \"cake\"</b>" };
            toast.Actions.Add(new ToastAction { Content = "Reply", ActionArgs = "a=1&b=<2>" });

            var xml = toast.GetToastXmlString();

            // In the raw string, angle brackets and ampersands must appear as entities while
            // double quotes stay literal in element text.
            Assert.Contains("&lt;b&gt;Tea &amp; \"cake\"&lt;/b&gt;", xml);
            var parsed = XElement.Parse(xml);
            // Parsing back must give the exact original values, which rules out double escaping in
            // both text and the arguments attribute.
            Assert.Equal("<b>Tea & \"cake\"</b>", parsed.Descendants("text").First().Value);
            Assert.Equal("a=1&b=<2>", parsed.Descendants("action").First().Attribute("arguments").Value);
        }

        [Fact]
        public void LongBodyIsCutAt100UnitsWithoutSplittingAPair()
        {
            var toast = new ToastData();
            // The emoji is one surrogate pair at units 99 and 100, so a plain 100-unit cut would
            // keep a lone high surrogate; the expected result drops the whole pair, leaving 99
            // letters.
            toast.BodyStrings.Add(new string('a', 99) + "\U0001F600" + new string('b', 20));

            var body = XElement.Parse(toast.GetToastXmlString()).Descendants("text").Single().Value;

            Assert.Equal(new string('a', 99), body);
        }
    }
}
