/*
 * Static string helpers: regex checks for digits and letters, GB2312 byte-length measuring, and
 * padding and slicing that count a Chinese character as two bytes. It also has lenient parsers for
 * timestamps, durations, amounts and phone numbers. PadString and both bSubstring overloads use
 * the same GB2312 encoding as bGetLength, so byte widths and byte offsets agree. PadString, the
 * GetCallDateTime overloads, GetCallTimeSpan and GetMoney catch every exception, log it through
 * the shared log4net logger and return a default value instead of throwing.
 */
using System;
using System.Text;

namespace DORLELIO.Client.Pda
{
    public class PdaUtil
    {
        private static readonly log4net.ILog logger
            = log4net.LogManager.GetLogger(typeof(PdaUtil));

        /// <summary>
        /// 判断字符串中是否只包含数字和字母
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsAlphanumeric(string str)
        {
            //定义验证用的正则表达式
            System.Text.RegularExpressions.Regex r =
                new System.Text.RegularExpressions.Regex("^[A-Za-z0-9]+$");

            // An empty string returns false because the pattern needs at least one character, and
            // a new Regex is built on every call.
            return r.IsMatch(str);
        }

        /// <summary>
        /// 判断字符串中是否只包含数字
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsNumber(string str)
        {
            //定义验证用的正则表达式
            System.Text.RegularExpressions.Regex r =
                new System.Text.RegularExpressions.Regex("^[0-9]+$");

            // Only ASCII 0-9 match, so "-1", "1.5" and "" all return false.
            return r.IsMatch(str);
        }

        /// <summary>
        /// 判断字符是否为中文字符
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool IsChinese(char c)
        {
            // Covers the basic CJK Unified Ideographs range up to U+9FA5, so full-width
            // punctuation returns false.
            return (c >= 0x4E00 && c <= 0x9FA5);
        }

        /// <summary>
        /// 根据字符串中包含的中文字符个数来确定实际长度
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int bGetLength(string str)
        {
            // GB2312 encodes ASCII as one byte and a Chinese character as two, so "ab中" counts as
            // 4.
            return Encoding.GetEncoding("gb2312").GetByteCount(str);
        }

        /// <summary>
        /// 对字符串从左侧或者右侧进行补全 
        /// </summary>
        /// <param name="str"></param>
        /// <param name="length"></param>
        /// <param name="ch"></param>
        /// <param name="padLeft"></param>
        /// <returns></returns>
        public static string PadString(string str, int length, char ch, bool padLeft)
        {
            string ret = "";
            try
            {
                int bLength = 0;
                // bLength is the number of extra bytes beyond one per character. For "中文a" (5
                // bytes, 3 chars) it is 2, so padding to 10 calls PadLeft(8), which adds 5
                // characters for a 10-byte result.
                bLength = bGetLength(str) - str.Length;
                if (padLeft)
                {
                    // A string already at least that wide is returned unchanged and never
                    // truncated. A negative target width throws and ends in the catch.
                    ret = str.PadLeft(length - bLength, ch);
                }
                else
                {
                    ret = str.PadRight(length - bLength, ch);
                }
            }
            catch (Exception ex)
            {
                // On any failure, including a null str, the empty string set above is returned.
                logger.Error("", ex);
            }

            return ret;
        }

        /// <summary>
        /// 根据字符串中包含的中文字符个数来确定实际长度,并截取相应字符串
        /// </summary>
        /// <param name="str"></param>
        /// <param name="startidx">起始位置</param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string bSubstring(string str, int startidx, int len)
        {
            // startidx and len are GB2312 byte offsets, not character indexes. A range that splits
            // a two-byte character does not give back that character, and an out-of-range pair
            // throws uncaught.
            Encoding encoding = Encoding.GetEncoding("gb2312");
            byte[] buffer = encoding.GetBytes(str);
            string result = encoding.GetString(buffer, startidx, len);
            return result;
        }

        /// <summary>
        /// 根据字符串中包含的中文字符个数来确定实际长度,并截取相应字符串
        /// </summary>
        /// <param name="str"></param>
        /// <param name="startidx"></param>
        /// <returns></returns>
        public static string bSubstring(string str, int startidx)
        {
            Encoding encoding = Encoding.GetEncoding("gb2312");
            byte[] buffer = encoding.GetBytes(str);
            // Takes everything from byte startidx to the end, e.g. "中文ab" with startidx 2 gives
            // "文ab".
            string result = encoding.GetString(buffer, startidx, buffer.Length - startidx);
            return result;
        }

        /// <summary>
        /// 把字符串转换为时间
        /// </summary>
        /// <param name="dateTimeStr"></param>
        /// <returns></returns>
        public static DateTime GetCallDateTime(string dateTimeStr)
        {
            DateTime callTime = new DateTime();
            try
            {
                // The match is exact, so a value without seconds or with single-digit fields
                // fails. A null provider means the current culture.
                callTime = DateTime.ParseExact(dateTimeStr,
                    "yyyy-MM-dd HH:mm:ss", null);
            }
            catch (Exception ex)
            {
                // On failure the default DateTime (year 1, midnight) is returned.
                logger.Error("", ex);
            }

            return callTime;
        }

        public static DateTime GetCallDateTime(string date,string time)
        {
            DateTime callTime = new DateTime();
            try
            {
                // The parts are joined with one space, so together they must match the same
                // pattern as the single-string overload.
                callTime = DateTime.ParseExact(date + " " + time,
                    "yyyy-MM-dd HH:mm:ss", null);
            }
            catch (Exception ex)
            {
                logger.Error("", ex);
            }

            return callTime;
        }

        public static int GetCallTimeSpan(string time)
        {
            int timeSpan = 0;
            try
            {
                // Expects at least three colon-separated parts, e.g. "01:02:03" gives 3600+120+3 =
                // 3723. Extra parts are ignored, and fewer parts throw and yield 0.
                string[] strarr = time.Split(':');

                int hour = Int32.Parse(strarr[0]);
                int min = Int32.Parse(strarr[1]);
                int sec = Int32.Parse(strarr[2]);

                // No range check is applied, so "00:90:00" gives 5400.
                timeSpan = hour * 3600 + min * 60 + sec;
            }
            catch (Exception ex)
            {
                logger.Error("", ex);
            }

            return timeSpan;
        }

        /// <summary>
        /// 把金额字符串转换为数值
        /// </summary>
        /// <param name="moneyStr"></param>
        /// <returns></returns>
        public static double GetMoney(string moneyStr)
        {
            double money = 0;
            try
            {
                // double.Parse follows the current culture's number format. Null or unparseable
                // input returns 0.
                money = double.Parse(moneyStr);
            }
            catch (Exception ex)
            {
                logger.Error("", ex);
            }

            return money;
        }

        /// <summary>
        /// 将电话号码字段中的非数字字符过滤，获得真正的电话号码
        /// </summary>
        /// <param name="phoneNo"></param>
        /// <returns></returns>
        public static string GetPhoneNo(string phoneNo)
        {
            // Every non-digit is removed, so "(010) 123-45" becomes "01012345". A null argument is
            // not caught here.
            return System.Text.RegularExpressions.Regex.Replace(phoneNo, "[^\\d]*", "");
        }
    }
}
