/*
 * Client proxy for the Northwind domain service, exposing one entity list per type and one query
 * factory per server query operation. All of them are backed by a container that registers the
 * three lists. Constructors chain down to the one taking a DomainClient, so a relative service
 * URI, an explicit URI or a ready client all end up in the base class.
 */
namespace SilverlightGridHierarchyUsingMVVMAndServices.Web
{
    using System;
    using System.Windows.Ria.Data;
    using SilverlightGridHierarchyUsingMVVMAndServices.Web;


    /// <summary>
    /// The 'NorthwindDomainContext' class.
    /// </summary>
    public sealed partial class NorthwindDomainContext : DomainContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NorthwindDomainContext" /> class.
        /// </summary>
        public NorthwindDomainContext() : 
                this(new HttpDomainClient(new Uri("DataService.axd/SilverlightGridHierarchyUsingMVVMAndServices-Web-NorthwindDomainService/", System.UriKind.Relative)))
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="NorthwindDomainContext" /> class.
        /// </summary>
        /// <param name="serviceUri">The service URI.</param>
        public NorthwindDomainContext(Uri serviceUri) : 
                this(new HttpDomainClient(serviceUri))
        {
        }
 
    
        /// <summary>
        /// Initializes a new instance of the <see cref="NorthwindDomainContext" /> class.
        /// </summary>
        /// <param name="domainClient">The domain client.</param>
        public NorthwindDomainContext(DomainClient domainClient) : 
                base(domainClient)
        {
        }

        #region Query methods
        
        /// <summary>
        /// Reads the list the container registered for Customer; loaded customers accumulate here,
        /// and MyDataContext returns this list directly.
        /// </summary>
        public EntityList<SilverlightGridHierarchyUsingMVVMAndServices.Web.Customer> Customers
        {
            get
            {
                return this.Entities.GetEntityList<SilverlightGridHierarchyUsingMVVMAndServices.Web.Customer>();
            }
        }

        public EntityList<SilverlightGridHierarchyUsingMVVMAndServices.Web.Order_Detail> Order_Details
        {
            get
            {
                return this.Entities.GetEntityList<SilverlightGridHierarchyUsingMVVMAndServices.Web.Order_Detail>();
            }
        }

        public EntityList<SilverlightGridHierarchyUsingMVVMAndServices.Web.Order> Orders
        {
            get
            {
                return this.Entities.GetEntityList<SilverlightGridHierarchyUsingMVVMAndServices.Web.Order>();
            }
        }

        public EntityQuery<SilverlightGridHierarchyUsingMVVMAndServices.Web.Customer> GetCustomersQuery()
        {
            // Names the server operation GetCustomers with no parameters; the final flag marks the
            // query composable, which is what lets callers such as MyDataContext append a Where
            // filter before loading.
            return this.CreateQuery<SilverlightGridHierarchyUsingMVVMAndServices.Web.Customer>("GetCustomers", null, false, true);
        }
  
        
        /// <summary>
        /// Used by Order.Details with an OrderID filter appended.
        /// </summary>
        public EntityQuery<SilverlightGridHierarchyUsingMVVMAndServices.Web.Order_Detail> GetOrder_DetailsQuery()
        {
            return this.CreateQuery<SilverlightGridHierarchyUsingMVVMAndServices.Web.Order_Detail>("GetOrder_Details", null, false, true);
        }
       
  
        /// <summary>
        /// Used by Customer.CustomerOrders with a CustomerID filter appended.
        /// </summary>
        public EntityQuery<SilverlightGridHierarchyUsingMVVMAndServices.Web.Order> GetOrdersQuery()
        {
            return this.CreateQuery<SilverlightGridHierarchyUsingMVVMAndServices.Web.Order>("GetOrders", null, false, true);
        }
        
        #endregion
   
        /// <summary>
        /// Return the entity container.
        /// </summary>
        protected override EntityContainer CreateEntityContainer()
        {
            // Called by the base class to build its Entities container; each type exposed by the
            // list properties above needs a list registered here.
            return new NorthwindDomainContextEntityContainer();
        }

        internal sealed class NorthwindDomainContextEntityContainer : EntityContainer
        {
            public NorthwindDomainContextEntityContainer()
            {
                // EntityListOperations.None declares no insert, update or delete operations for
                // the list.
                this.CreateEntityList<SilverlightGridHierarchyUsingMVVMAndServices.Web.Customer>(EntityListOperations.None);
                this.CreateEntityList<SilverlightGridHierarchyUsingMVVMAndServices.Web.Order>(EntityListOperations.None);
                this.CreateEntityList<SilverlightGridHierarchyUsingMVVMAndServices.Web.Order_Detail>(EntityListOperations.None);
            }
        }
    }
}
