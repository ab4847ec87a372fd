/*
 * Pins down how the JSON helpers read and write small payloads. Each test feeds literal JSON
 * strings to one group of helpers and asserts either the value picked out or the default returned
 * when the input does not fit. The tests need no server and share no state.
 */
using System.Collections.Generic;
using SoldeLix.JSONHandling;
using Xunit;

namespace LoginManagerTests
{
    public class JSONUtilsTests
    {
        [Fact]
        public void GetServiceUrl_ReadsTheTenantsServiceUrl_AndIsEmptyOnAnyMiss()
        {
            // One tenant with a string url for 3DSPACE and a number for 3DSEARCH, so one payload
            // covers a hit, a value of the wrong type and a missing tenant.
            string json = "{\"T1\":{\"3DSPACE\":{\"url\":\"https://space.t1\"},\"3DSEARCH\":{\"url\":5}}}";

            Assert.Equal("https://space.t1", JSONUtils.GetServiceUrlfromJOSNContent(json, "T1", "3DSPACE"));
            Assert.Equal("", JSONUtils.GetServiceUrlfromJOSNContent(json, "T2", "3DSPACE"));
            Assert.Equal("", JSONUtils.GetServiceUrlfromJOSNContent(json, "T1", "3DSEARCH"));
            // Malformed JSON gives an empty string rather than an exception.
            Assert.Equal("", JSONUtils.GetServiceUrlfromJOSNContent("{not json", "T1", "3DSPACE"));
            Assert.Equal("", JSONUtils.GetServiceUrlfromJOSNContent(json, "", "3DSPACE"));
        }

        [Fact]
        public void MousePreference_WrittenJsonReadsBack_AndEitherLockFlagLocks()
        {
            string mousePref;
            bool isLocked;
            // Round trip: the JSON built for setting a preference is parsed back, keeps its value
            // and reads as unlocked.
            JSONUtils.GetMousePreferenceFromJSONString(JSONUtils.GetJSONStringToSetMousePref("Pan"), out mousePref, out isLocked);
            Assert.Equal("Pan", mousePref);
            Assert.False(isLocked);

            // A repositories/preferences payload with lockState true reads as locked, and the
            // value comes from that preference entry.
            JSONUtils.GetMousePreferenceFromJSONString("{\"repositories\":[{\"preferences\":[{\"value\":\"Rotate\",\"lockState\":true}]}]}", out mousePref, out isLocked);
            Assert.Equal("Rotate", mousePref);
            Assert.True(isLocked);

            // Empty input gives an empty preference instead of throwing.
            JSONUtils.GetMousePreferenceFromJSONString("", out mousePref, out isLocked);
            Assert.Equal("", mousePref);
        }

        [Fact]
        public void RedirectUrl_ShareByLink_AndId_TakeOnlyStringValues()
        {
            Assert.Equal("https://back", JSONUtils.ExtractRedirectUrl("{\"x3ds_service_redirect_url\":\"https://back\"}"));
            Assert.Equal("", JSONUtils.ExtractRedirectUrl("{\"other\":1}"));
            Assert.True(JSONUtils.GetShareByLinkValue("{\"sharebylink\":\"true\"}"));
            // Only the string "true" counts; a JSON boolean true reads as false, just as a numeric
            // id reads as empty below.
            Assert.False(JSONUtils.GetShareByLinkValue("{\"sharebylink\":true}"));
            Assert.Equal("F1", JSONUtils.GetId("{\"id\":\"F1\"}"));
            Assert.Equal("", JSONUtils.GetId("{\"id\":7}"));
        }

        [Fact]
        public void FolderContent_KeepsTheListsAligned()
        {
            var titles = new List<string>();
            var types = new List<string>();
            var ids = new List<string>();

            // The second item has only an id, so null is appended to titles and types to keep the
            // three lists the same length, with index i describing one item. An empty items array
            // returns false.
            Assert.True(JSONUtils.Get3DDriveFolderContentValue("{\"items\":[{\"title\":\"a\",\"type\":\"doc\",\"id\":\"1\"},{\"id\":\"2\"}]}", ref titles, ref types, ref ids));
            Assert.Equal(new[] { "a", null }, titles);
            Assert.Equal(new[] { "doc", null }, types);
            Assert.Equal(new[] { "1", "2" }, ids);
            Assert.False(JSONUtils.Get3DDriveFolderContentValue("{\"items\":[]}", ref titles, ref types, ref ids));
        }

        [Fact]
        public void JobTicket_ChangesNothingUnlessAllThreeAreThere()
        {
            string ticket = "t0", jobTicket = "j0", actionUrl = "a0";
            // With actionurl missing, none of the three ref values is overwritten, not even the
            // two that were present.
            JSONUtils.GetJobTicket("{\"ticket\":\"t\",\"jobticket\":\"j\"}", ref ticket, ref jobTicket, ref actionUrl);
            Assert.Equal(new[] { "t0", "j0", "a0" }, new[] { ticket, jobTicket, actionUrl });

            JSONUtils.GetJobTicket("{\"ticket\":\"t\",\"jobticket\":\"j\",\"actionurl\":\"https://act\"}", ref ticket, ref jobTicket, ref actionUrl);
            Assert.Equal(new[] { "t", "j", "https://act" }, new[] { ticket, jobTicket, actionUrl });
        }
    }
}
