/*
 * Lists, as rows of request type, POS result code and expected answer text, what both PDA parts
 * write for each code; IEnumerable<object[]> is the row shape xUnit's MemberData accepts. Each
 * text begins with a line break because it follows the request's first line in the answer file.
 * For example, for Login with 210 the MainForm test expects R31.txt to read "DL   001" followed by
 * "\r\n1 0007\r\n".
 */
using System.Collections.Generic;

namespace PdaRelay.Tests
{
    /// <summary>The answer texts that both PDA parts write for a POS result code.</summary>
    static class AnswerTexts
    {
        public static IEnumerable<object[]> Common
        {
            get
            {
                // A new array is built on every get, so a change one test makes to a row cannot
                // reach another; the rows for 542 and 543 expect the same text.
                return new[]
                {
                    new object[] { "Login", "210", "\r\n1 0007\r\n" },
                    new object[] { "Login", "510", "\r\n0 密码错误\r\n" },
                    new object[] { "Login", "511", "\r\n0 帐户错误\r\n" },
                    new object[] { "Register", "220", "\r\n开台成功!\r\n" },
                    new object[] { "Register", "520", "\r\n开台-桌台未到\r\n" },
                    new object[] { "Register", "521", "\r\n开台-桌台在用\r\n" },
                    new object[] { "Register", "522", "\r\n开台-桌台已经被预订\r\n" },
                    new object[] { "Register", "523", "\r\n开台-桌台未清\r\n" },
                    new object[] { "MoveTable", "250", "\r\n换台成功！\r\n" },
                    new object[] { "MoveTable", "550", "\r\n转台-原始桌台不存在\r\n" },
                    new object[] { "MoveTable", "551", "\r\n转台-目标桌台不存在\r\n" },
                    new object[] { "MoveTable", "552", "\r\n转台-原始桌台没有被使用\r\n" },
                    new object[] { "MoveTable", "553", "\r\n转台-目标桌台禁用中\r\n" },
                    new object[] { "UnionTable", "260", "\r\n并台成功\r\n " },
                    new object[] { "UnionTable", "560", "\r\n并台-目标桌台不存在\r\n" },
                    new object[] { "UnionTable", "561", "\r\n并台-目标桌台未被使用\r\n" },
                    new object[] { "UnionTable", "562", "\r\n并台-子桌台不存在\r\n" },
                    new object[] { "UnionTable", "563", "\r\n并台-子桌台未被使用\r\n" },
                    new object[] { "OrderDish", "230", "\r\n点菜成功\r\n" },
                    new object[] { "OrderDish", "530", "\r\n点菜-桌台不存在\r\n" },
                    new object[] { "OrderDish", "531", "\r\n点菜-桌台没有客人消费\r\n" },
                    new object[] { "OrderDish", "532", "\r\n点菜-商品编码错误\r\n" },
                    new object[] { "OrderDish", "533", "\r\n点菜-商品已经禁用\r\n" },
                    new object[] { "ReverseDish", "240", "\r\n退菜成功\r\n" },
                    new object[] { "ReverseDish", "540", "\r\n退菜-台号不存在\r\n" },
                    new object[] { "ReverseDish", "541", "\r\n退菜-台号错误\r\n" },
                    new object[] { "ReverseDish", "542", "\r\n要退的菜不存在\r\n" },
                    new object[] { "ReverseDish", "543", "\r\n要退的菜不存在\r\n" },
                    new object[] { "ReverseDish", "544", "\r\n没有足够数量可退的菜\r\n" },
                };
            }
        }
    }
}
