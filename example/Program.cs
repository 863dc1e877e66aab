namespace SilverlightGridHierarchyUsingMVVMAndServices.Example
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using SilverlightGridHierarchyUsingMVVMAndServices.Stubs;
    using SilverlightGridHierarchyUsingMVVMAndServices.Web;

    /// <summary>
    /// The start that runs here: the Northwind service stand-in on loopback stands for the site
    /// the page came from, then this does what MainPage and its grid do.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using (var service = new NorthwindService())
            {
                Environment.SetEnvironmentVariable("APP_HOST_URI", service.Address.ToString());

                // MainPage binds a fresh MyDataContext and the grid reads Customers.
                IEnumerable<Customer> customers = new MyDataContext().Customers;
                Arrive(customers);
                foreach (Customer customer in customers)
                {
                    Console.WriteLine("{0} {1}, {2}, {3}", customer.CustomerID, customer.CompanyName, customer.City, customer.Country);
                    // Expanding a customer's row reads CustomerOrders.
                    IEnumerable<Order> orders = customer.CustomerOrders;
                    Arrive(orders);
                    foreach (Order order in orders)
                    {
                        Console.WriteLine("    order {0} of {1:yyyy-MM-dd}, freight {2}", order.OrderID, order.OrderDate, order.Freight);
                    }
                }

                // Expanding an order's row reads Details.
                Order first = customers.First().CustomerOrders.First();
                IEnumerable<Order_Detail> details = first.Details;
                Arrive(details);
                Console.WriteLine("line items of order {0}:", first.OrderID);
                foreach (Order_Detail detail in details)
                {
                    Console.WriteLine("    product {0}: {1} at {2}, discount {3}", detail.ProductID, detail.Quantity, detail.UnitPrice, detail.Discount);
                }
            }
        }

        /// <summary>
        /// The loads run in the background and the grid shows rows as they come; this waits for
        /// the first, which come with all the rest of their load.
        /// </summary>
        private static void Arrive<T>(IEnumerable<T> rows)
        {
            if (!SpinWait.SpinUntil(() => rows.Any(), 10000))
            {
                Console.WriteLine("    (nothing arrived)");
            }
        }
    }
}
