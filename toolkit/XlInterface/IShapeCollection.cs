using System.Collections.Generic;

namespace XlInterface
{
    /// <summary>Interface for a collection of Shapes in Microsoft Excel.</summary>
    public interface IShapeCollection
    {
        /// <summary>Gets the number of <see cref="IShape"/> in a <see cref="IShapeCollection"/>.</summary>
        int Count { get; }

        /// <summary>Gets a list of buttons in the shape collection.</summary>
        IEnumerable<IShape> Buttons { get; }

        /// <summary>Adds a new button by taking in the <see cref="IShape"/> of the button.</summary>
        /// <param name="button">Button to add.</param>
        /// <returns>New <see cref="IShape"/> created.</returns>
        IShape AddButton(IShape button);

        /// <summary>Adds a new button specifying the upperleft row and column, top and left, height and width of the button.</summary>
        /// <param name="upperLeftRow">Upper left row of the button.</param>
        /// <param name="top">Top of the button.</param>
        /// <param name="upperLeftColumn">Upperleft column of the button.</param>
        /// <param name="left">Left coordinate of the button.</param>
        /// <param name="height">Height of the button.</param>
        /// <param name="width">Width of the button.</param>
        /// <returns>New <see cref="IShape"/> created.</returns>
        IShape AddButton(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);

        /// <summary>Deletes all the shapes in the shape collection.</summary>
        void DeleteShapes();
    }

    /// <inheritdoc />
    public interface IShapeCollection<TShapeCollection> : IShapeCollection
    {
        /// <summary>
        /// Typed access to this collection as TShapeCollection. AddButton returns a newly created
        /// IShape rather than the one passed in. Later changes must go to the returned object.
        /// DeleteShapes removes every shape, not only the buttons listed by Buttons.
        /// </summary>
        TShapeCollection Self { get; }
    }
}
