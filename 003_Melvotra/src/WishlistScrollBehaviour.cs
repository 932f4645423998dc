/*
 * Binds the generic dynamic scroll to wishlist rows and ShoppingItem data.
 */
using Melvotra.Framework;
using UnityEngine;

public class WishlistScrollBehaviour : DynamicScrollBehaviour<WishlistItemBehaviour, ShoppingItem>
{
}
