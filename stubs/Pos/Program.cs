// Stand-in for a POS station (餐娱客户端): not the real POS. It connects to the relay, answers each
// <PosRequest> from its own data file (pos_data.xml beside it) and keeps the open tables, their
// guests and dishes in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace PosStandIn
{
    class Program
    {
        static int Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "127.0.0.1";
            int port = args.Length > 1 ? int.Parse(args[1]) : 8877;
            PosStation station = new PosStation(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pos_data.xml"));

            using (TcpClient client = new TcpClient(host, port))
            {
                Console.WriteLine("connected to " + host + ":" + port);
                NetworkStream stream = client.GetStream();
                MemoryStream request = new MemoryStream();
                byte[] buffer = new byte[65536];
                int read;
                // Each request is UTF-8 text ending in "\0"; each gets one answer in one send.
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        if (buffer[i] != 0)
                        {
                            request.WriteByte(buffer[i]);
                            continue;
                        }
                        string text = Encoding.UTF8.GetString(request.ToArray());
                        request.SetLength(0);
                        Console.WriteLine("-> " + text);
                        string answer = station.Answer(text);
                        Console.WriteLine("<- " + answer);
                        byte[] bytes = Encoding.UTF8.GetBytes(answer);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            Console.WriteLine("the relay closed the connection");
            return 0;
        }
    }

    class Table
    {
        public string Name;
        public bool InUse;
        public int Guests;
        public List<OrderedDish> Dishes = new List<OrderedDish>();
    }

    class OrderedDish
    {
        public XmlElement Product;
        public decimal Quantity;
        public decimal Price;
    }

    class PosStation
    {
        private readonly XmlDocument data = new XmlDocument();
        private readonly Dictionary<string, Table> tables = new Dictionary<string, Table>();

        public PosStation(string dataFile)
        {
            data.Load(dataFile);
            foreach (XmlElement table in data.SelectNodes("/PosData/Tables/Table"))
            {
                tables.Add(table.GetAttribute("code"), new Table { Name = table.InnerText });
            }
        }

        public string Answer(string requestXml)
        {
            XmlDocument request = new XmlDocument();
            request.LoadXml(requestXml);
            XmlElement root = request.DocumentElement;
            XmlDocument response = new XmlDocument();
            XmlElement answer = response.CreateElement("PosResponse");
            response.AppendChild(answer);
            Add(answer, "RequestId", Text(root, "RequestId"));
            XmlElement code = Add(answer, "ResultCode", "");
            XmlElement result = Add(answer, "ResultText", "");

            string type = root.GetAttribute("type");
            switch (type)
            {
                case "Login": code.InnerText = Login(root); break;
                case "Register": code.InnerText = Register(root); break;
                case "MoveTable": code.InnerText = MoveTable(root); break;
                case "UnionTable": code.InnerText = UnionTable(root); break;
                case "OrderDish": code.InnerText = OrderDish(root); break;
                case "ReverseDish": code.InnerText = ReverseDish(root); break;
                case "TableBill": code.InnerText = TableBill(root, answer); break;
                case "Init": code.InnerText = Init(answer); break;
                default: code.InnerText = "500"; break;
            }
            result.InnerText = type + " " + code.InnerText;
            return response.OuterXml;
        }

        private string Login(XmlElement request)
        {
            XmlElement waiter = (XmlElement)data.SelectSingleNode(
                "/PosData/Waiters/Waiter[@Code='" + Text(request, "Waiter").Replace("'", "") + "']");
            if (waiter == null)
            {
                return "511";
            }
            return waiter.GetAttribute("Password") == Text(request, "Password") ? "210" : "510";
        }

        private string Register(XmlElement request)
        {
            Table table;
            if (!tables.TryGetValue(Text(request, "TableNo"), out table))
            {
                return "520";
            }
            if (table.InUse)
            {
                return "521";
            }
            int guests;
            int.TryParse(Text(request, "GuestQuantity"), out guests);
            table.InUse = true;
            table.Guests = guests;
            return "220";
        }

        private string MoveTable(XmlElement request)
        {
            Table from, to;
            if (!tables.TryGetValue(Text(request, "FromTableNo"), out from)) return "550";
            if (!from.InUse) return "552";
            if (!tables.TryGetValue(Text(request, "ToTableNo"), out to)) return "551";
            if (to.InUse) return "554";
            to.InUse = true;
            to.Guests = from.Guests;
            to.Dishes.AddRange(from.Dishes);
            Close(from);
            return "250";
        }

        /// <summary>The first UnionTableNo is merged into the second.</summary>
        private string UnionTable(XmlElement request)
        {
            XmlNodeList numbers = request.SelectNodes("UnionTableNo");
            Table first, second;
            if (numbers.Count < 2 || !tables.TryGetValue(numbers[0].InnerText.Trim(), out first)) return "562";
            if (!first.InUse) return "563";
            if (!tables.TryGetValue(numbers[1].InnerText.Trim(), out second)) return "560";
            if (!second.InUse) return "561";
            if (first == second) return "563";
            second.Guests += first.Guests;
            second.Dishes.AddRange(first.Dishes);
            Close(first);
            return "260";
        }

        /// <summary>TableNo, OpenTable and Dish repeat for each dish; nothing is ordered unless all are valid.</summary>
        private string OrderDish(XmlElement request)
        {
            List<KeyValuePair<Table, OrderedDish>> orders = new List<KeyValuePair<Table, OrderedDish>>();
            foreach (XmlElement dish in request.SelectNodes("Dish"))
            {
                Table table;
                if (!tables.TryGetValue(Before(dish, "TableNo"), out table)) return "530";
                if (!table.InUse && !bool.Parse(Before(dish, "OpenTable"))) return "531";
                XmlElement product = Product(Text(dish, "ProductCode"));
                if (product == null) return "532";
                decimal price = Number(Text(dish, "Price"));
                orders.Add(new KeyValuePair<Table, OrderedDish>(table, new OrderedDish
                {
                    Product = product,
                    Quantity = Number(Text(dish, "Quantity")),
                    Price = price < 0 ? Number(Text(product, "Price")) : price
                }));
            }
            foreach (KeyValuePair<Table, OrderedDish> order in orders)
            {
                order.Key.InUse = true;
                order.Key.Dishes.Add(order.Value);
            }
            return "230";
        }

        private string ReverseDish(XmlElement request)
        {
            List<KeyValuePair<Table, XmlElement>> returns = new List<KeyValuePair<Table, XmlElement>>();
            foreach (XmlElement dish in request.SelectNodes("Dish"))
            {
                Table table;
                if (!tables.TryGetValue(Before(dish, "TableNo"), out table)) return "540";
                string productCode = Text(dish, "ProductCode");
                decimal ordered = table.Dishes.Where(d => Text(d.Product, "ProductCode") == productCode).Sum(d => d.Quantity);
                if (ordered == 0) return "542";
                if (Number(Text(dish, "Quantity")) > ordered) return "544";
                returns.Add(new KeyValuePair<Table, XmlElement>(table, dish));
            }
            foreach (KeyValuePair<Table, XmlElement> item in returns)
            {
                string productCode = Text(item.Value, "ProductCode");
                decimal quantity = Number(Text(item.Value, "Quantity"));
                foreach (OrderedDish ordered in item.Key.Dishes.Where(d => Text(d.Product, "ProductCode") == productCode))
                {
                    decimal taken = Math.Min(quantity, ordered.Quantity);
                    ordered.Quantity -= taken;
                    quantity -= taken;
                }
                item.Key.Dishes.RemoveAll(d => d.Quantity == 0);
            }
            return "240";
        }

        private string TableBill(XmlElement request, XmlElement answer)
        {
            Table table;
            if (!tables.TryGetValue(Text(request, "TableNo"), out table)) return "580";
            if (table.Dishes.Count == 0) return "581";
            Add(answer, "Balance", Money(table.Dishes.Sum(d => d.Quantity * d.Price)));
            foreach (OrderedDish ordered in table.Dishes)
            {
                XmlElement dish = Add(answer, "Dish", "");
                Add(dish, "ProductName", Text(ordered.Product, "ProductName"));
                Add(dish, "Price", Money(ordered.Price));
                Add(dish, "Quantity", ordered.Quantity.ToString(CultureInfo.InvariantCulture));
            }
            return "200";
        }

        /// <summary>TableNos, ProductTypes and Dishes, in that order after the result text.</summary>
        private string Init(XmlElement answer)
        {
            XmlElement tableNos = Add(answer, "TableNos", "");
            foreach (XmlElement table in data.SelectNodes("/PosData/Tables/Table"))
            {
                Add(tableNos, "TableNo", table.InnerText).SetAttribute("code", table.GetAttribute("code"));
            }
            XmlElement productTypes = Add(answer, "ProductTypes", "");
            foreach (XmlElement type in data.SelectNodes("/PosData/ProductTypes/ProductType"))
            {
                productTypes.AppendChild(answer.OwnerDocument.ImportNode(type, true));
            }
            XmlElement dishes = Add(answer, "Dishes", "");
            foreach (XmlElement dish in data.SelectNodes("/PosData/Dishes/Dish"))
            {
                dishes.AppendChild(answer.OwnerDocument.ImportNode(dish, true));
            }
            return "200";
        }

        private static void Close(Table table)
        {
            table.InUse = false;
            table.Guests = 0;
            table.Dishes = new List<OrderedDish>();
        }

        private XmlElement Product(string productCode)
        {
            foreach (XmlElement dish in data.SelectNodes("/PosData/Dishes/Dish"))
            {
                if (Text(dish, "ProductCode") == productCode)
                {
                    return dish;
                }
            }
            return null;
        }

        /// <summary>The nearest element of that name before a Dish: its TableNo or OpenTable.</summary>
        private static string Before(XmlElement dish, string name)
        {
            for (XmlNode node = dish.PreviousSibling; node != null; node = node.PreviousSibling)
            {
                if (node.Name == name)
                {
                    return node.InnerText.Trim();
                }
            }
            return "";
        }

        private static string Text(XmlElement parent, string name)
        {
            XmlNode node = parent.SelectSingleNode(name);
            return node == null ? "" : node.InnerText.Trim();
        }

        private static decimal Number(string text)
        {
            decimal number;
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        private static string Money(decimal amount)
        {
            return amount.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static XmlElement Add(XmlElement parent, string name, string text)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(name);
            element.InnerText = text;
            parent.AppendChild(element);
            return element;
        }
    }
}
