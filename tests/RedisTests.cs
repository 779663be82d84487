/*
 * Exercises the Redis helper redUtil and the static RedisController writers against a live Redis
 * server, then reads the raw keys back through a StackExchange.Redis IDatabase to pin the stored
 * layout. xUnit builds a new instance for every test, so the constructor flushes the "steptest:*"
 * scratch keys and the "SOUR:*" machine keys before each one. Every test therefore starts with
 * both prefixes empty, and exact counts do not depend on earlier runs. The machine test writes
 * through the controller and checks key names and value forms. The other tests call redUtil
 * directly for plain values, batches, JSON, hashes, counters, ordered counter listings and expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Step.Database.Controllers;
using Step.Database.Redis;
using Step.Model.DTOModels;
using StackExchange.Redis;
using Xunit;

namespace Step.Database.Tests
{
    public class RedisTests
    {
        /// <summary>
        /// Both fields reach the same server: redis is the shared redUtil.man instance under test,
        /// and db is a plain database from its connRedis multiplexer, used to check stored values
        /// without going through the helper.
        /// </summary>
        private readonly redUtil redis = redUtil.man;
        private readonly IDatabase db = redUtil.connRedis.GetDatabase();

        public RedisTests()
        {
            // Flushing both prefixes keeps counts such as redCountKey("steptest:*") exact and
            // removes machine keys left by another test.
            redis.redFlushKey("steptest:*");
            redis.redFlushKey("SOUR:*");
        }

        [Fact]
        public void MachineDataIsWrittenUnderItsKeys()
        {
            // Process and program numbers become zero-padded two-digit key segments, so process 3
            // is read under ProductionProcesses:03 and the reps writers land under Programs:01;
            // the maintenance key below keeps 3 unpadded.
            RedisController.WriteProductionNotification(3, "Running");
            RedisController.WriteProductionName(3, "Bracket");
            RedisController.WriteProductionRepsTarget(12, "40");
            RedisController.WriteProductionRepsDone(12, "7");
            Assert.True(RedisController.WriteStartProgram(1));
            Assert.True(RedisController.WriteEndProgram(1));
            Assert.True(RedisController.WritePartId(2, "P-17"));
            Assert.True(RedisController.WriteMaintenance(3, "Oil", 80, "Change the oil"));
            Assert.True(RedisController.WriteCurrentUser(42));
            Assert.True(RedisController.WriteToolName(4, "Drill 8"));
            Assert.True(RedisController.WriteAlarmsConfigCurr(new Dictionary<string, string> { { "1", "Door" } }));
            Assert.True(RedisController.WriteAlarmsConfigEn(new Dictionary<string, string> { { "1", "Door" } }));
            Assert.True(RedisController.WriteAlarmsConfigIt(new Dictionary<string, string> { { "1", "Porta" } }));
            Assert.True(RedisController.SendMessage(new DTOMessageModel { Title = "Hello", Text = "World" }));
            // WriteNotification targets the same key as WriteProductionNotification above, so the
            // read-back expects the later value Stopped.
            Assert.True(RedisController.WriteNotification(3, "Stopped"));

            Assert.Equal("Stopped", (string)db.StringGet("SOUR:Machine:ProductionProcesses:03:Notification"));
            Assert.Equal("Bracket", (string)db.StringGet("SOUR:Machine:ProductionProcesses:03:Name"));
            Assert.Equal("40", (string)db.StringGet("SOUR:Machine:ProductionProcesses:12:Programs:01:RepsTarget"));
            Assert.Equal("7", (string)db.StringGet("SOUR:Machine:ProductionProcesses:12:Programs:01:RepsDone"));
            Assert.True(db.KeyExists("SOUR:Machine:ProductionProcesses:01:Programs:01:StartTime"));
            Assert.True(db.KeyExists("SOUR:Machine:ProductionProcesses:01:Programs:01:EndTime"));
            Assert.Equal("P-17", (string)db.StringGet("SOUR:Machine:ProductionProcesses:02:Programs:01:PartId"));
            // Maintenance fields are separate string keys under Maintenences:3, and the completion
            // 80 comes back as the text "80".
            Assert.Equal(new[] { "Oil", "80", "Change the oil" }, new[] { "Title", "Completion", "Description" }.Select(f => (string)db.StringGet("SOUR:Machine:Maintenences:3:" + f)).ToArray());
            Assert.Equal("42", (string)db.StringGet("SOUR:Machine:Hmi:User"));
            Assert.Equal("Drill 8", (string)db.StringGet("SOUR:Machine:OperatingGroups:04:ToolName"));
            Assert.Equal("Porta", (string)db.HashGet("SOUR:AdpConf:Plc:Condition:It", "1"));
            Assert.Equal("Door", (string)db.HashGet("SOUR:AdpConf:Plc:Condition:Curr", "1"));
            Assert.Equal("Door", (string)db.HashGet("SOUR:AdpConf:Plc:Condition:En", "1"));
            // Only the prefix is checked: the message is stored as camel-cased JSON that begins
            // with title and text.
            Assert.StartsWith("{\"title\":\"Hello\",\"text\":\"World\"", (string)db.StringGet("SOUR:Machine:Messages"));
        }

        [Fact]
        public void ValuesAndHashesAreWrittenReadAndDeleted()
        {
            // redHash prefixes a name with SOUR:, so opt1 becomes SOUR:opt1.
            Assert.Equal("SOUR:opt1", redis.redHash("opt1"));
            Assert.True(redis.setRSV("steptest:a", "1"));
            Assert.Equal("1", redis.getRSV("steptest:a"));
            // A missing key reads back as null from getRSV, whereas a missing hash field below
            // reads back as an empty string.
            Assert.Null(redis.getRSV("steptest:missing"));
            Assert.True(redis.setRKeys(new[] { new KeyValuePair<RedisKey, RedisValue>("steptest:b", "2"), new KeyValuePair<RedisKey, RedisValue>("steptest:c", "3") }));
            // getRKeys returns values in the order of the keys it is given, with null in the place
            // of a missing key.
            Assert.Equal(new[] { "1", "2", null }, redis.getRKeys(new RedisKey[] { "steptest:a", "steptest:b", "steptest:none" }).Select(v => (string)v).ToArray());
            Assert.True(redis.setJson("steptest:json", new { MachineId = 5 }));
            // setJson camel-cases property names, so MachineId is stored as machineId.
            Assert.Equal("{\"machineId\":5}", redis.getRSV("steptest:json"));

            Assert.True(redis.redSaveHash("steptest:h1", new[] { new KeyValuePair<string, string>("x", "1") }));
            Assert.True(redis.redSaveHashList("steptest:h1", new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("y", "2") }));
            Assert.True(redis.redSaveHashDict("steptest:h1", new Dictionary<string, string> { { "z", "3" } }));
            // The array, list and dictionary writers all add to the same hash without clearing it,
            // so x, y and z accumulate into three fields.
            Assert.Equal(new Dictionary<string, string> { { "x", "1" }, { "y", "2" }, { "z", "3" } }, redis.redGetHashDict("steptest:h1"));
            Assert.Equal(3, redis.redGetHash("steptest:h1").Length);
            Assert.Equal("2", redis.redGetHashField("steptest:h1", "y"));
            Assert.Equal("", redis.redGetHashField("steptest:h1", "none"));
            Assert.True(redis.redHashPresentSz("steptest:h1"));
            // steptest:a holds a plain string, not a hash, so redHashPresent is false for it.
            Assert.False(redis.redHashPresent("steptest:a"));

            // At this point five keys exist under the prefix: a, b, c, json and h1. numRecRedis
            // counts the whole server, so it can only be at least that.
            Assert.Equal(5, redis.redCountKey("steptest:*"));
            Assert.True(redis.numRecRedis >= 5);
            Assert.NotNull(redis.redServInfo()[0]);
            // redDelKey is expected to return true both times, even after the key is already gone.
            Assert.True(redis.redDelKey("steptest:a"));
            Assert.True(redis.redDelKey("steptest:a"));
            Assert.True(redis.redFlushKey("steptest:*"));
            Assert.Equal(0, redis.redCountKey("steptest:*"));
        }

        [Fact]
        public void CountersStartFromNothingAndReset()
        {
            // A missing counter reads as 0, and increments and decrements create the key on first
            // use. Here the value goes 0 → 1 → 2 → 1, and a fresh key that is decremented goes to
            // -1.
            Assert.Equal(0, redis.getRCnt("steptest:count"));
            Assert.Equal(1, redis.setRCntI("steptest:count"));
            Assert.Equal(2, redis.setRCntI("steptest:count"));
            Assert.Equal(1, redis.setRCntD("steptest:count"));
            Assert.Equal(1, redis.getRCnt("steptest:count"));
            Assert.Equal(-1, redis.setRCntD("steptest:down"));
            // resetRCnt is true on the first call and false when it is repeated on the same key.
            Assert.True(redis.resetRCnt("steptest:count"));
            Assert.False(redis.resetRCnt("steptest:count"));
            // A non-numeric value reads as counter 0 instead of failing.
            redis.setRSV("steptest:text", "abc");
            Assert.Equal(0, redis.getRCnt("steptest:text"));
        }

        [Fact]
        public void CountersAreListedInEachOrder()
        {
            redis.setRSV("steptest:cnt:b", "9");
            redis.setRSV("steptest:cnt:a", "10");
            redis.setRSV("steptest:cnt:c", "x");
            // Substring(13) strips the 13-character prefix "steptest:cnt:", leaving a, b and c.
            // The value "x" lists as 0.
            string Keys(redUtil.kvpOrderBy order) => string.Join(",", redis.redGetCounterByKey("steptest:cnt:*", order).Select(p => p.Key.Substring(13) + "=" + p.Value));
            Assert.Equal("a=10,b=9,c=0", Keys(redUtil.kvpOrderBy.KeyAsc));
            Assert.Equal("c=0,b=9,a=10", Keys(redUtil.kvpOrderBy.KeyDesc));
            // Values sort as numbers, not text: 10 ranks above 9, so ascending order gives c=0,
            // b=9, a=10.
            Assert.Equal("c=0,b=9,a=10", Keys(redUtil.kvpOrderBy.ValAsc));
            Assert.Equal("a=10,b=9,c=0", Keys(redUtil.kvpOrderBy.ValDesc));
        }

        [Fact]
        public void ExpiryIsSetOnlyWhenAsked()
        {
            // The third argument is a lifetime in seconds, and each range allows for time passing
            // between the write and the check.
            redis.setRSV("steptest:ttl", "v", 90);
            Assert.InRange(db.KeyTimeToLive("steptest:ttl").Value.TotalSeconds, 80, 90);
            redis.redSaveHash("steptest:hash", new[] { new KeyValuePair<string, string>("f", "1") }, 60);
            Assert.InRange(db.KeyTimeToLive("steptest:hash").Value.TotalSeconds, 50, 60);
            redis.redSaveHashDict("steptest:dict", new Dictionary<string, string> { { "f", "1" } }, 30);
            Assert.InRange(db.KeyTimeToLive("steptest:dict").Value.TotalSeconds, 20, 30);
            // A lifetime of -1 leaves the key without expiry, so KeyTimeToLive returns null.
            redis.redSaveHashDict("steptest:none", new Dictionary<string, string> { { "f", "1" } }, -1);
            Assert.Null(db.KeyTimeToLive("steptest:none"));
            // A 1-second lifetime followed by a 1.5-second sleep shows that the key really
            // expires.
            redis.setRSV("steptest:short", "v", 1);
            System.Threading.Thread.Sleep(1500);
            Assert.Null(redis.getRSV("steptest:short"));
        }
    }
}
