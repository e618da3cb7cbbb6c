/*
 * Flattens an order fetched through the operation service into an OrderDetail holding the order
 * number, id and waiter name. It adds one ItemDetail per plain product item and one
 * ItemCompoundDetail per compound item. Each root item is tested against both item interfaces in
 * turn, so an item matching neither adds nothing. The values are copied into new model objects, so
 * later changes to the order are not seen in the result.
 */
using System;
using System.Collections.Generic;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.Extensions
{
    public static class OperationServiceExtension
    {

        public static OrderDetail GetOrderDetail(this IOperationService operationService, Guid orderId)
        {
            var order = operationService.GetOrderById(orderId);
            // Both lists start empty before the loop, so an order with no items yields an
            // OrderDetail with two empty lists rather than null ones.
            var orderDetail = new OrderDetail
            {
                OrderNumber = order.Number,
                OrderId = order.Id,
                OrderWaiter = order.Waiter?.Name,
                ItemDetails = new List<ItemDetail>(),
                ItemCompoundDetails = new List<ItemCompoundDetail>()
            };

            foreach (var rootItem in order.Items)
            {
                var orderProductItem = rootItem as IOrderProductItem;
                if (orderProductItem != null)
                {
                    orderDetail.ItemDetails.Add(new ItemDetail
                    {
                        ProductId = orderProductItem.Product.Id,
                        ProductName = orderProductItem.Product.Name,
                        Amount = orderProductItem.Amount,
                        ProductWaiterId = orderProductItem.Waiter.Id,
                        ProductWaiterName = orderProductItem.Waiter.Name,
                        ProductComment = orderProductItem.Comment?.Comment
                    });
                }
                var orderCompoundItem = rootItem as IOrderCompoundItem;
                if (orderCompoundItem != null)
                {
                    var compoundItem = new ItemCompoundDetail
                    {
                        ProductWaiterId = orderCompoundItem.Waiter.Id, ProductWaiterName = orderCompoundItem.Waiter.Name,
                        ProductComment = orderCompoundItem.Comment?.Comment,
                        Amount = orderCompoundItem.Amount
                    };
                    // A missing component leaves its id as Guid.Empty and its name null. For
                    // example, a compound item with only a primary component yields
                    // SecondaryProductId equal to Guid.Empty and SecondaryProductName null.
                    if (orderCompoundItem.PrimaryComponent!=null)
                    {
                        compoundItem.PrimaryProductId = orderCompoundItem.PrimaryComponent.Product.Id;
                        compoundItem.PrimaryProductName = orderCompoundItem.PrimaryComponent.Product.Name;
                    }
                    
                    if (orderCompoundItem.SecondaryComponent != null)
                    {
                        compoundItem.SecondaryProductId = orderCompoundItem.SecondaryComponent.Product.Id;
                        compoundItem.SecondaryProductName = orderCompoundItem.SecondaryComponent.Product.Name;
                    }
                    orderDetail.ItemCompoundDetails.Add(compoundItem);
                }
            }

            return orderDetail;
        }
    }
}
