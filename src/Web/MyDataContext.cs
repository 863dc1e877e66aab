/*
 * View model for a three-level hierarchy: Customers loads customers on first read, and the partial
 * Customer and Order additions load a customer's orders and an order's detail lines on first read.
 * All loads go through one shared static NorthwindDomainContext, whose lists and association
 * collections fill as results arrive.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Ria.Data;

namespace SilverlightGridHierarchyUsingMVVMAndServices.Web
{
    public class MyDataContext
    {
        /// <summary>
        /// Created on first access, then shared by every MyDataContext instance and every entity's
        /// loading property.
        /// </summary>
        private static NorthwindDomainContext _domainContext;
        public static NorthwindDomainContext DomainContext
        {
            get
            {
                if (_domainContext == null)
                {
                    _domainContext = new NorthwindDomainContext();
                }
                return _domainContext;
            }
        }

        bool customersLoaded = false;
        public IEnumerable<Customer> Customers
        {
            get
            {
                if (!customersLoaded)
                {
                    // Load starts the request and returns at once; the live entity list returned
                    // below stays empty until results arrive.
                    DomainContext.Load(DomainContext.GetCustomersQuery());
                    customersLoaded = true;
                }
                return DomainContext.Customers;
            }
        }
    }
}

namespace SilverlightGridHierarchyUsingMVVMAndServices.Web
{
    public partial class Customer
    {
        bool ordersLoaded = false;

        public IEnumerable<Order> CustomerOrders
        {
            get
            {
                if (!ordersLoaded)
                {
                    // The query is narrowed to this customer's ID before it is sent, and the flag
                    // stops a second request on later reads.
                    MyDataContext.DomainContext.Load(MyDataContext.DomainContext.GetOrdersQuery().Where(o => o.CustomerID == this.CustomerID));
                    ordersLoaded = true;
                }
                return this.Orders;
            }
        }

    }
}

namespace SilverlightGridHierarchyUsingMVVMAndServices.Web
{
    public partial class Order
    {
        bool detailsLoaded = false;
        public IEnumerable<Order_Detail> Details
        {
            get
            {
                if (!detailsLoaded)
                {
                    MyDataContext.DomainContext.Load(MyDataContext.DomainContext.GetOrder_DetailsQuery().Where(o => o.OrderID == this.OrderID));
                    detailsLoaded = true;
                }
                return this.Order_Details;
            }
        }
    }
}
