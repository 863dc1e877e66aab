using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Ria.Data;
using SilverlightGridHierarchyUsingMVVMAndServices.Stubs;
using SilverlightGridHierarchyUsingMVVMAndServices.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SilverlightGridHierarchyUsingMVVMAndServices.Tests
{
    /// <summary>
    /// Loading, through MyDataContext and the entities as src/Web joins them, against the
    /// Northwind service stand-in, which this starts on a free loopback port.
    /// </summary>
    public class LoadingTests
    {
        /// <summary>
        /// The static initializer runs Start before any test uses Service. APP_HOST_URI must be set
        /// before any MyDataContext builds an HttpDomainClient from a relative URI, or that
        /// constructor throws InvalidOperationException.
        /// </summary>
        private static readonly NorthwindService Service = Start();

        private static NorthwindService Start()
        {
            var service = new NorthwindService();
            Environment.SetEnvironmentVariable("APP_HOST_URI", service.Address.ToString());
            return service;
        }

        internal static Uri ServiceUri(NorthwindService service)
        {
            return new Uri(service.Address, NorthwindService.ServicePath);
        }

        /// <summary>
        /// Load returns at once, so reads are polled for up to 10000 ms. A timeout fails the test
        /// instead of letting it go on with partial rows.
        /// </summary>
        internal static void Arrive(Func<bool> done)
        {
            Assert.True(SpinWait.SpinUntil(done, 10000), "the load did not arrive");
        }

        /// <summary>
        /// Each entry is the query name plus the raw query string, such as
        /// "GetOrders?CustomerID=ANATR". Other tests on the shared service add entries too, so
        /// tests compare with a count taken beforehand rather than with an absolute number.
        /// </summary>
        private static int Requests(string query)
        {
            return Service.Requests.Count(r => r == query);
        }

        /// <summary>
        /// An earlier test may already have loaded this customer into the shared list. Waiting for
        /// its ID, rather than for a count, works either way.
        /// </summary>
        private static Customer LoadedCustomer(string customerID)
        {
            IEnumerable<Customer> customers = new MyDataContext().Customers;
            Arrive(() => customers.Any(c => c.CustomerID == customerID));
            return customers.Single(c => c.CustomerID == customerID);
        }

        [Fact]
        public void Customers_LoadsOncePerInstanceIntoTheSharedList()
        {
            var data = new MyDataContext();
            int before = Requests("GetCustomers");
            IEnumerable<Customer> customers = data.Customers;
            Assert.Same(MyDataContext.DomainContext.Customers, customers);
            Assert.Same(customers, data.Customers);
            // Four customers may already be present from earlier loads, so this also waits for a
            // new request. The final assert then shows that reading Customers twice sent exactly
            // one GetCustomers.
            Arrive(() => customers.Count() == 4 && Requests("GetCustomers") > before);
            Assert.Equal(new[] { "ALFKI", "ANATR", "ANTON", "BERGS" }, customers.Select(c => c.CustomerID));
            Assert.Equal("Alfreds Futterkiste", customers.First().CompanyName);
            Assert.Equal(before + 1, Requests("GetCustomers"));
        }

        [Fact]
        public void CustomerOrders_LoadsThatCustomersOrdersOnceIntoTheLiveAssociation()
        {
            Customer customer = LoadedCustomer("ANATR");
            var arrived = new List<Order>();
            // Subscribing before CustomerOrders is read catches the Add events that
            // OnSourceChanged raises as the background merge lands. Two events mean both ANATR
            // rows are in.
            customer.Orders.CollectionChanged += (sender, e) => arrived.AddRange(e.NewItems.Cast<Order>());
            int before = Requests("GetOrders?CustomerID=ANATR");
            IEnumerable<Order> orders = customer.CustomerOrders;
            Assert.Same(customer.Orders, orders);
            Assert.Same(orders, customer.CustomerOrders);
            Arrive(() => arrived.Count == 2);
            Assert.Equal(new[] { 10308, 10625 }, orders.Select(o => o.OrderID));
            // The events come in the same order as the association enumerates the loaded orders.
            Assert.Equal(orders, arrived);
            Assert.Equal(before + 1, Requests("GetOrders?CustomerID=ANATR"));
        }

        [Fact]
        public void Details_LoadsThatOrdersLineItemsOnceIntoTheLiveAssociation()
        {
            IEnumerable<Order> orders = LoadedCustomer("BERGS").CustomerOrders;
            Arrive(() => orders.Any(o => o.OrderID == 10280));
            Order order = orders.Single(o => o.OrderID == 10280);
            int before = Requests("GetOrder_Details?OrderID=10280");
            IEnumerable<Order_Detail> details = order.Details;
            Assert.Same(order.Order_Details, details);
            Assert.Same(details, order.Details);
            Arrive(() => details.Count() == 2);
            Assert.Equal(new[] { 24, 55 }, details.Select(d => d.ProductID));
            Assert.Equal(before + 1, Requests("GetOrder_Details?OrderID=10280"));
        }

        [Fact]
        public async Task SharedContext_MergesByIdentityAndASecondLoadAddsNoDuplicates()
        {
            NorthwindDomainContext context = MyDataContext.DomainContext;
            // Load is awaited, so Merge has finished. The second load finds every identity already
            // present and drops each arrival, so the first Customer instance stays in place.
            await context.Load(context.GetCustomersQuery());
            Customer first = context.Customers.First();
            await context.Load(context.GetCustomersQuery());
            Assert.Equal(4, context.Customers.Count());
            Assert.Same(first, context.Customers.First());

            // Three line items of one order: each known by (OrderID, ProductID), not by OrderID alone.
            EntityQuery<Order_Detail> details = context.GetOrder_DetailsQuery().Where(d => d.OrderID == 10643);
            // Identity is EntityKey.Create(OrderID, ProductID), a Tuple. With the key (10643, 28)
            // distinct from (10643, 39), all three rows are kept, and loading twice still leaves
            // three.
            await context.Load(details);
            await context.Load(details);
            Assert.Equal(new[] { 28, 39, 46 }, context.Order_Details.Where(d => d.OrderID == 10643).Select(d => d.ProductID));
        }

        [Fact]
        public async Task OrderCustomer_UnsetResolvesToTheLoadedCustomer()
        {
            // A fresh context holds only its own loads. No Customer is assigned to the order, so
            // order.Customer resolves through the EntityRef filter over the loaded customers.
            var context = new NorthwindDomainContext(ServiceUri(Service));
            await context.Load(context.GetCustomersQuery());
            await context.Load(context.GetOrdersQuery());
            Order order = context.Orders.Single(o => o.OrderID == 10365);
            Customer customer = context.Customers.Single(c => c.CustomerID == "ANTON");
            Assert.Same(customer, order.Customer);
            Assert.Equal(new[] { order }, customer.Orders);
        }

        [Fact]
        public async Task DomainContext_TalksToTheServiceItIsGivenAndSendsTheFilter()
        {
            using (var other = new NorthwindService())
            {
                Uri address = ServiceUri(other);
                // The Uri constructor and the explicit HttpDomainClient constructor must both
                // reach the second server, so it records the same request twice, in order.
                foreach (var context in new[] { new NorthwindDomainContext(address), new NorthwindDomainContext(new HttpDomainClient(address)) })
                {
                    int events = 0;
                    context.Orders.CollectionChanged += (sender, e) => events++;
                    await context.Load(context.GetOrdersQuery().Where(o => o.CustomerID == "ANTON"));
                    Assert.Equal(10365, Assert.Single(context.Orders).OrderID);
                    // Merge raises one Add event per entity it keeps, so one matching order gives
                    // exactly one event.
                    Assert.Equal(1, events);
                }
                Assert.Equal(new[] { "GetOrders?CustomerID=ANTON", "GetOrders?CustomerID=ANTON" }, other.Requests);
            }
        }

        [Fact]
        public async Task LoadedEntity_RefusesChanges()
        {
            var context = new NorthwindDomainContext(ServiceUri(Service));
            // The Where filter is sent to the server as CustomerID=ALFKI, so Single sees one row.
            // The assignment is expected to throw and leave City as it was loaded.
            await context.Load(context.GetCustomersQuery().Where(c => c.CustomerID == "ALFKI"));
            Customer customer = context.Customers.Single();
            Assert.Throws<InvalidOperationException>(() => customer.City = "Hamburg");
            Assert.Equal("Berlin", customer.City);
        }
    }

    /// <summary>
    /// The entity rules and the associations, on entities that are in no list.
    /// </summary>
    public class EntityTests
    {
        [Fact]
        public void Property_ValidatesBeforeChangingAndRaisesOnlyOnChange()
        {
            var customer = new Customer { CustomerID = "ALFKI" };
            var changed = new List<string>();
            customer.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // The failed assignment leaves CustomerID unchanged, so validation happens before the
            // value is stored.
            Assert.Throws<ValidationException>(() => customer.CustomerID = "ALFKI2");
            Assert.Equal("ALFKI", customer.CustomerID);
            customer.City = "Berlin";
            // Assigning the same value again raises no second PropertyChanged, so only one "City"
            // is recorded.
            customer.City = "Berlin";
            Assert.Equal(new[] { "City" }, changed);
        }

        [Fact]
        public void OrderCustomer_MovesTheOrderBetweenCustomersAndCopiesThenClearsTheKey()
        {
            var alfki = new Customer { CustomerID = "ALFKI" };
            var anatr = new Customer { CustomerID = "ANATR" };
            var order = new Order { OrderID = 10643 };

            order.Customer = alfki;
            Assert.Equal(new[] { order }, alfki.Orders);
            // Reassigning Customer moves the order out of the old customer's Orders and into the
            // new one's, and copies the new key. Setting it to null clears both.
            order.Customer = anatr;
            Assert.Empty(alfki.Orders);
            Assert.Equal(new[] { order }, anatr.Orders);
            Assert.Equal("ANATR", order.CustomerID);
            order.Customer = null;
            Assert.Empty(anatr.Orders);
            Assert.Null(order.CustomerID);

            // From the collection's side the same: Add sets Customer and the key once.
            alfki.Orders.Add(order);
            Assert.Same(alfki, order.Customer);
            Assert.Equal("ALFKI", order.CustomerID);
            Assert.Equal(new[] { order }, alfki.Orders);
        }

        [Fact]
        public void OrderDetailOrder_CopiesOrderIDAndSoMovesItsIdentity()
        {
            var order = new Order { OrderID = 10248 };
            var detail = new Order_Detail { ProductID = 11 };
            // Before an Order is set, OrderID holds the default 0, so the identity is (0, 11).
            // Equality compares the tuple's parts.
            Assert.Equal(EntityKey.Create(0, 11), detail.GetIdentity());

            detail.Order = order;
            Assert.Equal(10248, detail.OrderID);
            Assert.Equal(EntityKey.Create(10248, 11), detail.GetIdentity());
            Assert.Equal(new[] { detail }, order.Order_Details);
            // Removing through the collection calls its detach action once. That clears
            // detail.Order and resets OrderID to 0, so the detail's identity goes back to (0, 11).
            order.Order_Details.Remove(detail);
            Assert.Null(detail.Order);
            Assert.Equal(0, detail.OrderID);
        }
    }
}
