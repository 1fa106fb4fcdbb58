/*
 * Checks PdaUtil's GB2312 byte measuring, padding and cutting, and its date, time, money, phone
 * and character-class helpers. Bad input must log an Error event and return the type's default.
 */
using System;
using System.Linq;
using DORLELIO.Client.Pda;
using log4net.Core;
using Xunit;

namespace PdaRelay.Tests
{
    public class PdaUtilTests
    {
        [Fact]
        public void ChineseText_IsMeasuredPaddedAndCutInGb2312Bytes()
        {
            // "a" and "b" are one byte each and 中 is two, giving 4; padding to 6 adds two spaces
            // on the side the flag picks.
            Assert.Equal(4, PdaUtil.bGetLength("ab中"));
            Assert.Equal("ab中  ", PdaUtil.PadString("ab中", 6, ' ', false));
            Assert.Equal("  ab中", PdaUtil.PadString("ab中", 6, ' ', true));
            // Starting at byte 2 skips 宫, and 4 bytes take 保鸡; starting at byte 8 skips all four
            // characters, leaving "abc".
            Assert.Equal("保鸡", PdaUtil.bSubstring("宫保鸡丁abc", 2, 4));
            Assert.Equal("abc", PdaUtil.bSubstring("宫保鸡丁abc", 8));
        }

        [Fact]
        public void Helpers_ConvertGoodInput()
        {
            Assert.Equal(new DateTime(2026, 12, 14, 8, 30, 5), PdaUtil.GetCallDateTime("2026-12-14 08:30:05"));
            Assert.Equal(new DateTime(2026, 12, 14, 8, 30, 5), PdaUtil.GetCallDateTime("2026-12-14", "08:30:05"));
            // 01:02:03 is 1×3600 + 2×60 + 3 = 3723 seconds.
            Assert.Equal(3723, PdaUtil.GetCallTimeSpan("01:02:03"));
            Assert.Equal(12.5, PdaUtil.GetMoney("12.5"));
            // Non-digits are dropped, keeping 01012345.
            Assert.Equal("01012345", PdaUtil.GetPhoneNo("(010) 123-45"));
            Assert.True(PdaUtil.IsNumber("001002"));
            Assert.False(PdaUtil.IsNumber("001a"));
            Assert.True(PdaUtil.IsAlphanumeric("A01"));
            Assert.False(PdaUtil.IsAlphanumeric("A-1"));
        }

        [Fact]
        public void Helpers_LogBadInput_AndGiveTheDefault()
        {
            Func<object>[] bad =
            {
                () => PdaUtil.GetCallDateTime("14/12/2026"),
                () => PdaUtil.GetCallDateTime("2026-12-14", "8h30"),
                () => PdaUtil.GetCallTimeSpan("1:2"),
                () => PdaUtil.GetMoney("abc"),
                () => PdaUtil.PadString(null, 4, ' ', false),
            };
            // The defaults pair with the helpers by index and must have each helper's return type,
            // because boxed int 0 and double 0.0 are not equal.
            object[] defaults = { new DateTime(), new DateTime(), 0, 0.0, "" };
            for (int i = 0; i < bad.Length; i++)
            {
                // Clearing the log before each call means the Error event found belongs to that
                // call alone.
                Station.Log.Clear();
                Assert.Equal(defaults[i], bad[i]());
                Assert.Contains(Station.Log.GetEvents(), e => e.Level == Level.Error);
            }
        }
    }
}
