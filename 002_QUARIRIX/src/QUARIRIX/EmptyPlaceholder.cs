/*
 * Declares an empty class with no fields or methods.
 */
namespace QUARIRIX {
    class EmptyPlaceholder {
    }
}
