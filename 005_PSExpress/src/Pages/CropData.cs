using System;
using Windows.Foundation;

namespace PSExpress.Pages
{
	/// <summary>
	/// Cropdata class stores the following information for a given image
	/// 1. Location and size of cropped rectangle
	/// 2. Scale of image and straighten angle of image
	/// 3. Flip orientation of image
	/// 4. Utility functions to provide values derived by combining information from various handles set
	/// </summary>
	public class CropData
	{
		/// <summary>
		/// This enum represents the various PSX image orientations.
		/// </summary>
		public enum PSXOrientationType
		{
			psx_normal = 0x0,  /* Normal orientation */
			psx_90 = 0x1,      /* 90 degrees counterclockwise from original */
			psx_180 = 0x2,     /* 180 degrees counterclockwise from original */
			psx_mirror = 0x4   /* Mirror original */
		} /* PSXOrientationType */

		private Rect mCropRect; //If straighten angle = flip factor = 0, then this is the rect form of the cropped box
		private Point mImageTopLeft; //Absolute coordinates of original image corner corresponding to top left corner of the original image before doing any rotation/flip.
		private Point mImageTopRight; //Absolute coordinates of original image corner corresponding to top right corner of the original image before doing any rotation/flip.
		private Point mImageBottomLeft;//Absolute coordinates of original image corner corresponding to bottom left corner of the original image before doing any rotation/flip.
		private Point mImageBottomRight;//Absolute coordinates of original image corner corresponding to bottom right corner of the original image before doing any rotation/flip.
		private Point mCenterOfCropRect;//Absolute coordinates of center of cropped rectangle
		private double mDisplayedImageHeight;
		private double mDisplayedImageWidth;
		private double mScreenHeight;//Height of UI xaml display area
		private double mScreenWidth;//Width of UI xaml display area
		private int mOrientationAngle;//Flip Orientation of image as per rotation and flips combined
		private int mFlipVertical; //Flip vertical orientation of image
		private int mFlipHorizontal;//Flip horizontal orientation of image
		private double mStraightenAngle;//Store Straighten angle of image
		private double mScale;//Current scale of image
		private enum CropSides //Cropped box four extreme sides.
		{
			Top = 0,
			Left = 0,
			Bottom = 1,
			Right = 1
		};

		private enum FixingAxis //Axes along which  sides will be taken straight due to change in “Aspect Ratio is Frozen” field.
		{
			X_Axis = 0,
			Y_Axis,
			None
		};
		public CropData(double screenH,double screenW, double imageH, double imageW)
		{
			mDisplayedImageHeight = imageH;
			mDisplayedImageWidth = imageW;
			mScreenHeight = screenH;
			mScreenWidth = screenW;
			mFlipVertical = 1;
			mFlipHorizontal = 1;
			mOrientationAngle = 0;
			mCropRect = new Rect(0, 0, 0, 0);
		}
		/// <summary>
		/// Reset to initial state
		/// </summary>
		public void Reset()
		{
			mFlipHorizontal = 1;
			mFlipVertical = 1;
			mOrientationAngle = 0;
			mStraightenAngle = 0;
		}

		/// <summary>
		/// This function resets the state of crop box to current crop attributes stored in crop data corresponding to specified image.
		/// </summary>
		/// <param name="centerOfRotationOnImage">
		/// Center of crop box.
		/// </param>
		/// <param name="cropRectHeight">
		/// Height of crop rectangle.
		/// </param>
		/// <param name="cropRectWidth">
		/// Width of crop rectangle.
		/// </param>
		/// <param name="userOrientation">
		/// User orientation of the image.
		/// </param>
		/// <param name="rotationAngle">
		/// Rotated angle of the image.
		/// </param>
		public void ReInitializeCropData(Point centerOfRotationOnImage, double cropRectHeight, double cropRectWidth, uint userOrientation, double rotationAngle)
		{
			// The flip sign product and the orientation angle, both taken before the new flags are
			// applied.
			int lastFlipFactor = mFlipHorizontal * mFlipVertical;
			int lastOrientationAngle = mOrientationAngle;

			SetOrientationAngle(userOrientation);

			int presentFlipFactor = mFlipHorizontal * mFlipVertical;
			int presentOrientationAngle = mOrientationAngle;

			// Multiplying the old and new flip sign products flips the straighten angle's sign
			// only when the mirrored state changes, because a mirror reverses the sense of
			// rotation.
			SetStraightenAngle(((lastFlipFactor) * (presentFlipFactor)) * rotationAngle);
			mScale = GetInitialImageScale();
			// Turning the orientation by a quarter turn, in either direction, exchanges the box's
			// width and height, so they are swapped before being placed on screen.
			if (Math.Abs(presentOrientationAngle - lastOrientationAngle) == 90 || Math.Abs(presentOrientationAngle - lastOrientationAngle) == 270)
				Swap(ref cropRectHeight, ref cropRectWidth);

			Point presentCenterOfCropRect = new Point();
			// Turns a point given on the image into screen space by adding the offset of the
			// centred image, then rotates and scales it about the screen centre the same way the
			// image is drawn.
			presentCenterOfCropRect.X = (mScreenWidth - mDisplayedImageWidth) / 2 + centerOfRotationOnImage.X;
			presentCenterOfCropRect.Y = (mScreenHeight - mDisplayedImageHeight) / 2 + centerOfRotationOnImage.Y;

			// The flip sign product reverses the rotation direction for a mirrored image; the
			// angle is in degrees and is converted to radians here.
			presentCenterOfCropRect = RotatePoint(presentCenterOfCropRect.X, presentCenterOfCropRect.Y, mScreenWidth / 2, mScreenHeight / 2, mFlipHorizontal * mFlipVertical * (mOrientationAngle + mStraightenAngle) * Math.PI / 180);
			presentCenterOfCropRect = ScalePoint(presentCenterOfCropRect.X, presentCenterOfCropRect.Y, mScreenWidth / 2, mScreenHeight / 2, mScale * mFlipHorizontal, mScale * mFlipVertical);
			SetCropRectCenterAndCropHandles(presentCenterOfCropRect, cropRectHeight * mScale, cropRectWidth * mScale);
			// The corners are built last because they depend on the scale and angles set above.
			InitializeImageCornerCorrespondingPointsOnCanvas();
		}

		/// <summary>
		/// Get size of the displayed image
		/// </summary>
		/// <returns>point with x and Y components are width and height respectively</returns>
		public Point GetDisplayImageSize()
		{
			return new Point(mDisplayedImageWidth, mDisplayedImageHeight);
		}

		/// <summary>
		/// Assigns input straighten angle to image
		/// </summary>
		/// <param name="angle">An angle in range -45 to 45 degrees</param>
		public void SetStraightenAngle(double angle)
		{
			mStraightenAngle = angle;
		}

		/// <summary>
		///  Get straighten angle assigned to image
		/// </summary>
		/// <returns>A double value representing the straighten angle value</returns>
		public double GetStraightenAngle()
		{
			return mStraightenAngle;
		}
		/// <summary>
		/// Initializes the flip angles on the basis of input user orientation as specified by PSX
		/// </summary>
		/// <param name="userOrientation">Orientation flags of the image</param>
		public void SetOrientationAngle(uint userOrientation)
		{
			// Bit 1 is a quarter turn, bit 2 a half turn, and bit 4 a mirror; when both rotation
			// bits are set the turns add to three quarters, which is stored as +90.
			uint rotate90 = userOrientation & 1;
			uint rotate180 = userOrientation & 2;
			uint flipVertical = userOrientation & 4;

			mFlipVertical = 1;
			mFlipHorizontal = 1;
			mOrientationAngle = 0;

			if (flipVertical > 0)
			{
				// With a mirror, zero or three-quarter turns combine into a horizontal flip, and a
				// single or half turn into a vertical flip, so exactly one factor is ever -1.
				if (((rotate90 > 0) && (rotate180 > 0)) || ((rotate90 == 0) && (rotate180 == 0)))
					mFlipHorizontal = -1;
				else
					mFlipVertical = -1;
				if (rotate90 > 0)
					mOrientationAngle = 90;
			}
			else
			{
				if ((rotate90 > 0) && (rotate180 > 0))
					mOrientationAngle = 90;
				else if (rotate90 > 0)
					mOrientationAngle = -90;
				else if (rotate180 > 0)
					mOrientationAngle = 180;
			}

		}

		/// <summary>
		/// Get Orientation angle as provided by the user
		/// </summary>
		/// <returns>orientation ange in degrees</returns>
		public double GetOrientationAngle()
		{
			return mOrientationAngle;
		}

		/// <summary>
		/// Provides flip horizontal factor of image.
		/// </summary>
		/// <returns>an integer with values 1 or -1</returns>
		public int GetFlipHorizontalFactor()
		{
			return mFlipHorizontal;
		}
		/// <summary>
		/// Provides flip vertical factor of image
		/// </summary>
		/// <returns>an integer with value 1 or -1</returns>
		public int GetFlipVerticalFactor()
		{
			return mFlipVertical;
		}

		/// <summary>
		/// Sets the scale factor of image
		/// </summary>
		/// <param name="scale">a double value</param>
		public void SetScale(double scale)
		{
			mScale = scale;
		}
		/// <summary>
		/// Provides the scale factor used to render image.
		/// </summary>
		/// <returns>a double value</returns>
		public double GetScale()
		{
			return mScale;
		}
		/// <summary>
		/// This function stores the center of the crop box and sets the crop handles around it.
		/// </summary>
		/// <param name="inCropCenter">Center of crop box</param>
		/// <param name="inCropRectHeight">Height of crop box</param>
		/// <param name="inCropRectWidth">width of crop box</param>
		public void SetCropRectCenterAndCropHandles(Point inCropCenter, double inCropRectHeight, double inCropRectWidth)
		{
			mCenterOfCropRect = inCropCenter; //Center of cropped rectangle
			// The box is centred on inCropCenter; e.g. a centre of (400, 300) with size 200 by 100
			// gives top 250, left 300, bottom 350, right 500.
			SetCropHandles(inCropCenter.Y - inCropRectHeight / 2, inCropCenter.X - inCropRectWidth / 2, inCropCenter.Y + inCropRectHeight / 2, inCropCenter.X + inCropRectWidth / 2);
		}
		/// <summary>
		/// This function modifies the member mCropRect with coordinates of top left corner, width and height of crop rectangle. There is a need to form a rectangle as shifting and rotation along with zoom may lead to the crop rectangle representing either a diamond or a rectangle with sides not parallel to the axes.
		/// </summary>
		/// <param name="top">The absolute y-coordinate of the top side of the crop rectangle</param>
		/// <param name="left">The absolute x-coordinate of the left side of the crop rectangle</param>
		/// <param name="bottom">The absolute y-coordinate of the bottom side of the crop rectangle</param>
		/// <param name="right">The absolute x-coordinate of the right side of the crop rectangle</param>
		public void SetCropHandles(double top, double left, double bottom, double right)
		{
			mCropRect.X = left;
			mCropRect.Y = top;
			mCropRect.Height = bottom - top;
			mCropRect.Width = right - left;
		}
		/// <summary>
		/// This function is used to get the crop rectangle’s side coordinates. Each of these parameters are takenby the function as references and is used to store the corresponding coordinates after gettingit from the stored crop rectangle in mCropRect.
		/// </summary>
		/// <param name="top">parameter to store top of crop rectangle</param>
		/// <param name="left">parameter to store left of crop rectangle</param>
		/// <param name="bottom">parameter to store bottom of crop rectangle</param>
		/// <param name="right">parameter to store right of crop rectangke</param>
		public void GetCropHandles(out double top, out double left, out double bottom, out double right)
		{
			top = mCropRect.Top;
			left = mCropRect.Left;
			bottom = mCropRect.Bottom;
			right = mCropRect.Right;
		}
		/// <summary>
		/// This function is used to delta shift the current crop rectangle and is called in case of zoom in and zoom out operation. For every zoom operation we need to reinitialize the bounding rectangle from the present crop rectangle. The stored value in mCropRect has to change by the amount the crop rectangle dimensions change for the zoom operation. Therefore we pass the difference in the sides coordinates as parameters to the function.
		/// </summary>
		/// <param name="deltaTop">Change in top ordinate of crop rectangle</param>
		/// <param name="deltaLeft">Change in left abscissa of crop rectangle</param>
		/// <param name="deltaBottom">Change in bottom ordinate of crop rectangle</param>
		/// <param name="deltaRight">Change in right abscissa of crop rectangle</param>
		public void DeltaShiftCropHandles(double deltaTop, double deltaLeft, double deltaBottom, double deltaRight)
		{
			mCropRect.Y += deltaTop;
			mCropRect.X += deltaLeft;
			// Height and width change by how far the bottom and right sides move relative to the
			// top and left, so equal deltas only translate the box.
			mCropRect.Height += deltaBottom - deltaTop;
			mCropRect.Width += deltaRight - deltaLeft;

		}
		/// <summary>
		/// This function is used to get the current crop rectangle width.
		/// </summary>
		/// <returns>Crop rectangle width</returns>
		public double GetCropRectWidth()
		{
			return mCropRect.Width;
		}
		/// <summary>
		/// This function is used to get the current crop rectangle height.
		/// </summary>
		/// <returns>Crop rectangle height</returns>
		public double GetCropRectHeight()
		{
			return mCropRect.Height;
		}
		public double GetCropRectDiagonal()
		{
			double diagonal = Math.Sqrt(Math.Pow(mCropRect.Width, 2) + Math.Pow(mCropRect.Height, 2));
			return diagonal;
		}

		/// <summary>
		/// This function returns the stored central point of crop rectangle with reference to the bitmap.
		/// </summary>
		/// <returns>Center of crop rectangle, a point</returns>
		public Point GetCropRectCenter()
		{
			return mCenterOfCropRect;
		}
		/// <summary>
		/// This function calculates shift of center of crop rectangle.
		/// </summary>
		/// <returns>changeInCenterOfCropRect in each direction, a point</returns>
		public Point GetChangeInCenterOfCropRect()
		{
			Point changeInCenterOfCropRect = new Point();
			// This also stores the new centre, so calling it twice in a row returns zero the
			// second time.
			changeInCenterOfCropRect.X = mCropRect.X + mCropRect.Width / 2 - mCenterOfCropRect.X;
			changeInCenterOfCropRect.Y = mCropRect.Y + mCropRect.Height / 2 - mCenterOfCropRect.Y;
			mCenterOfCropRect.X += changeInCenterOfCropRect.X;
			mCenterOfCropRect.Y += changeInCenterOfCropRect.Y;
			return changeInCenterOfCropRect;
		}

		/// <summary>
		/// This function resizes by aspect ratio fixed or with aspect ratio changed.
		/// </summary>
		/// <param name="theta">A double value representing arbitrary rotation angle in radians</param>
		/// <param name="inDraggedHandleName">Dragged handle name eg: top-left, top-right, bottom-right, bottom left</param>
		/// <param name="cropBoxConstraint">Cropbox aspect ratio status, fixed or changed</param>
		public void ResizeCropRectOntoImage(double theta, HandleDragged inDraggedHandleName, CropBoxManipulationConstraint cropBoxConstraint)
		{
			if (inDraggedHandleName == HandleDragged.HandleTopLeft)
			{
				HandleResizingOfCropBox(ref mCropRect, mImageTopRight, mImageTopLeft, mImageBottomRight, mImageBottomLeft, CropSides.Top, CropSides.Top, theta, cropBoxConstraint);
			}
			else if (inDraggedHandleName == HandleDragged.HandleTopRight)
			{
				HandleResizingOfCropBox(ref mCropRect, mImageTopRight, mImageTopLeft, mImageBottomRight, mImageBottomLeft, CropSides.Top, CropSides.Bottom, theta, cropBoxConstraint);
			}
			else if (inDraggedHandleName == HandleDragged.HandleBottomLeft)
			{
				HandleResizingOfCropBox(ref mCropRect, mImageTopRight, mImageTopLeft, mImageBottomRight, mImageBottomLeft, CropSides.Bottom, CropSides.Top, theta, cropBoxConstraint);
			}
			else if (inDraggedHandleName == HandleDragged.HandleBottomRight)
			{
				HandleResizingOfCropBox(ref mCropRect, mImageTopRight, mImageTopLeft, mImageBottomRight, mImageBottomLeft, CropSides.Bottom, CropSides.Bottom, theta, cropBoxConstraint);
			}
		}

		/// <summary>
		/// Moves image corner corresponding points to a new location by rotating by an angle specified in radians.
		/// </summary>
		/// <param name="inCenterX">X value of point to rotate about</param>
		/// <param name="inCenterY">Y value of point to rotate about</param>
		/// <param name="inAngleRadian">An angle in radians to rotate the points by</param>
		public void RotateImageCorrespondingPoints(double inCenterX, double inCenterY, double inAngleRadian)
		{
			if (inAngleRadian == 0)
			{
				return;
			}

			//This part of the code rotates the image corner correspondingly based on straighten angle.
			mImageTopLeft = RotatePoint(mImageTopLeft.X, mImageTopLeft.Y, inCenterX, inCenterY, inAngleRadian);
			mImageTopRight = RotatePoint(mImageTopRight.X, mImageTopRight.Y, inCenterX, inCenterY, inAngleRadian);
			mImageBottomLeft = RotatePoint(mImageBottomLeft.X, mImageBottomLeft.Y, inCenterX, inCenterY, inAngleRadian);
			mImageBottomRight = RotatePoint(mImageBottomRight.X, mImageBottomRight.Y, inCenterX, inCenterY, inAngleRadian);

		}
		/// <summary>
		/// Moves image corner corresponding points to a new location by scaling with specified scale factors.
		/// </summary>
		/// <param name="inCenterX">X value of point to scale about</param>
		/// <param name="inCenterY">Y value of point to scale about</param>
		/// <param name="scaleX">Scaling factor along the X direction</param>
		/// <param name="scaleY">Scaling factor along the Y direction</param>
		public void ScaleImageCorrespondingPoints(double inCenterX, double inCenterY, double scaleX, double scaleY)
		{
			mImageTopLeft = ScalePoint(mImageTopLeft.X, mImageTopLeft.Y, inCenterX, inCenterY, scaleX, scaleY);
			mImageTopRight = ScalePoint(mImageTopRight.X, mImageTopRight.Y, inCenterX, inCenterY, scaleX, scaleY);
			mImageBottomLeft = ScalePoint(mImageBottomLeft.X, mImageBottomLeft.Y, inCenterX, inCenterY, scaleX, scaleY);
			mImageBottomRight = ScalePoint(mImageBottomRight.X, mImageBottomRight.Y, inCenterX, inCenterY, scaleX, scaleY);
		}

		/// <summary>
		/// This function is used to check whether a point lies within the image corner rectangle. The tests for this purpose is done on the points representing the crop rectangle. All crop rectangle points should lie within these image correspondnig rectangle. The four points representing each corner of the image are represented as a rectangle as it aids visualization and is more intuitive.
		/// </summary>
		/// <param name="inPoint">Point whose location has to checked</param>
		/// <returns>Whether the point exist with in image corresponding rectangle or not</returns>
		public bool PointExistWithInImageCorrespondingRect(Point inPoint)
		{
			/* Here the sign of the area of each triangle formed by taking two adjacent rect points and the crop rectangle corner point is checked. If all of the areas have same sign then the point is inside the rectangle. */
			bool ifNegArea1 = IfAreaNegative(inPoint, mImageTopLeft, mImageTopRight);
			bool ifNegArea2 = IfAreaNegative(inPoint, mImageTopRight, mImageBottomRight);
			bool ifNegArea3 = IfAreaNegative(inPoint, mImageBottomRight, mImageBottomLeft);
			bool ifNegArea4 = IfAreaNegative(inPoint, mImageBottomLeft, mImageTopLeft);
			// A point is inside when it lies on the same side of all four edges, whichever way the
			// corners wind; a point exactly on an edge counts as negative.
			if (((ifNegArea1 && ifNegArea2 && ifNegArea3 && ifNegArea4) == true) || ((!ifNegArea1 && !ifNegArea2 && !ifNegArea3 && !ifNegArea4) == true))
				return true;
			return false;
		}
		/// <summary>
		/// This function calculates the initial scale for zoom in and zoom out operation
		/// </summary>
		/// <returns>Initial image scale</returns>
		double GetInitialImageScale()
		{
			int minPixelBelowScreenBars = 150, minPixelNextToScreenSides = 40;
			Point canvasDimension = CanvasSizeToOccupyRotatedImage(mStraightenAngle, mOrientationAngle);
			// Leaves 40 pixels at each side and 150 above and below, and never enlarges beyond 1;
			// e.g. a 1366 by 768 screen with a 1000 by 800 rotated image gives min(1.286→1, 0.585)
			// = 0.585.
			double xScale = Math.Min(1, (mScreenWidth - 2 * minPixelNextToScreenSides) / canvasDimension.X);
			double yScale = Math.Min(1, (mScreenHeight - 2 * minPixelBelowScreenBars) / canvasDimension.Y);

			return Math.Min(yScale, xScale);
		}
		/// <summary>
		/// This function determines the initial minimum available size of the UI canvas to be used to display the image with its long side filling the screen.
		/// </summary>
		/// <param name="angle">Straighten angle of image in degrees to be included when calculating the bounding rectangle</param>
		/// <param name="orientation">Orientation of image in degrees</param>
		/// <returns>Dimension of bounding rectangle</returns>
		Point CanvasSizeToOccupyRotatedImage(double angle, int orientation)
		{
			double imageHeight, imageWidth;
			// A quarter turn in either direction exchanges the image's width and height.
			if (Math.Abs(orientation) == 90)
			{
				imageHeight = mDisplayedImageWidth;
				imageWidth = mDisplayedImageHeight;
			}
			else
			{
				imageHeight = mDisplayedImageHeight;
				imageWidth = mDisplayedImageWidth;
			}
			Point originalImageCorner = new Point(imageWidth, imageHeight);
			// Rotating the corner (w, h) both ways about the origin and taking the larger
			// components gives the bounding box of the straightened image, which is symmetric
			// about its centre.
			Point rotatedCWImageCorner = RotatePoint(originalImageCorner.X, originalImageCorner.Y, 0, 0, angle * Math.PI / 180);
			Point rotatedACWImageCorner = RotatePoint(originalImageCorner.X, originalImageCorner.Y, 0, 0, -1 * (angle * Math.PI / 180));
			Point canvasDimension = new Point();
			canvasDimension.X = Math.Max(rotatedCWImageCorner.X, rotatedACWImageCorner.X);
			canvasDimension.Y = Math.Max(rotatedCWImageCorner.Y, rotatedACWImageCorner.Y);

			return canvasDimension;
		}
		/// <summary>
		/// This function rotates a given point about a center.
		/// </summary>
		/// <param name="inPointX">x coordinate of point to rotate</param>
		/// <param name="inPointY">y coordinate of point to rotate</param>
		/// <param name="inCenterX">x coordinate of point to rotate about</param>
		/// <param name="inCenterY">y coordinate of point to rotate about</param>
		/// <param name="inAngleRadian">angle in radians to rotate the points by</param>
		/// <returns>location of the rotated point</returns>
		Point RotatePoint(double inPointX, double inPointY, double inCenterX, double inCenterY, double inAngleRadian)
		{
			// An exact zero skips the trigonometry, so an unrotated point comes back unchanged
			// rather than picking up rounding error.
			if (inAngleRadian == 0)
			{
				return new Point(inPointX, inPointY);
			}

			Point outPoint = new Point();
			// With y pointing down, a positive angle turns the point counterclockwise on screen.
			outPoint.X = (inPointX - inCenterX) * Math.Cos(inAngleRadian) + (inPointY - inCenterY) * Math.Sin(inAngleRadian) + inCenterX;
			outPoint.Y = -1 * (inPointX - inCenterX) * Math.Sin(inAngleRadian) + (inPointY - inCenterY) * Math.Cos(inAngleRadian) + inCenterY;
			return outPoint;
		}
		/// <summary>
		/// This function scales a point along X and Y axis.
		/// </summary>
		/// <param name="pointX">x coordinate of the point to be scaled</param>
		/// <param name="pointY">y coordinate of the point to be scaled</param>
		/// <param name="inCenterX">x coordinate of point to scale about</param>
		/// <param name="inCenterY">y coordinate of point to scale about</param>
		/// <param name="scaleX">scaling factor</param>
		/// <param name="scaleY">scaling factor</param>
		/// <returns>A Point representing the scaled location</returns>
		Point ScalePoint(double pointX, double pointY, double inCenterX, double inCenterY, double scaleX, double scaleY)
		{
			Point outPoint = new Point();
			outPoint.X = (pointX - inCenterX) * scaleX + inCenterX;
			outPoint.Y = (pointY - inCenterY) * scaleY + inCenterY;
			return outPoint;
		}
		/// <summary>
		/// This function is used to check the area of the triangles formed by two adjacent points of the image rectangle and the point.
		/// </summary>
		/// <param name="inCropBoxCorner">point</param>
		/// <param name="inLinePoint1">first vertex of the triangle formed with point</param>
		/// <param name="inLinePoint2">second vertex of the triangle formed with point</param>
		/// <returns>negative area of triangle or not</returns>
		bool IfAreaNegative(Point inCropBoxCorner, Point inLinePoint1, Point inLinePoint2)
		{
			/* Notation:
			point = (ptx, pty)
			inLinePoint1 = (x1, y1)
			inLinePoint2 = (x2, y2)
			*/
			double ptx = inCropBoxCorner.X;
			double x1 = inLinePoint1.X;
			double x2 = inLinePoint2.X;
			double pty = inCropBoxCorner.Y;
			double y1 = inLinePoint1.Y;
			double y2 = inLinePoint2.Y;
			/* Calculate the area of the triangle formed by the two adjacent points of image rectangle and the point. If the area is positive, we can conclude that the point lies to the right of the line formed by the two adjacent points of the rectangle. */
			double area = ptx * (y1 - y2) - pty * (x1 - x2) + (x1 * y2 - y1 * x2);
			if (area <= 0)
				return true;
			return false;
		}
		/// <summary>
		/// This function is used to bring the point into the line formed by two adjacent image corners. We first check if the point lies to the left of the line. If it doesn’t then we take the point straight along either X or Y or both axes.
		/// </summary>
		/// <param name="inCropBoxCorner">point</param>
		/// <param name="inAxis">axis along which alignment will happen</param>
		/// <param name="inLinePoint1"> first point of the line</param>
		/// <param name="inLinePoint2">second point of the line</param>
		/// <returns>A point with new location</returns>
		Point BringPointIntoLine(Point inCropBoxCorner, FixingAxis inAxis, Point inLinePoint1, Point inLinePoint2)
		{
			// Points already on the allowed side are returned unchanged.
			if (IfAreaNegative(inCropBoxCorner, inLinePoint1, inLinePoint2))
				return inCropBoxCorner;

			double ptx = inCropBoxCorner.X;
			double x1 = inLinePoint1.X;
			double x2 = inLinePoint2.X;
			double pty = inCropBoxCorner.Y;
			double y1 = inLinePoint1.Y;
			double y2 = inLinePoint2.Y;

			double new_ptx = inCropBoxCorner.X;
			double new_pty = inCropBoxCorner.Y;
			if (inAxis == FixingAxis.X_Axis || inAxis == FixingAxis.None)
				new_pty = (ptx * (y1 - y2) + (x1 * y2 - y1 * x2)) / (x1 - x2);
			if (inAxis == FixingAxis.Y_Axis || inAxis == FixingAxis.None)
				new_ptx = (pty * (x1 - x2) - (x1 * y2 - y1 * x2)) / (y1 - y2);
			// With no fixed axis, the point moves halfway toward each of the two projections.
			if (inAxis == FixingAxis.None)
			{
				new_ptx = (ptx + new_ptx) / 2;
				new_pty = (pty + new_pty) / 2;
			}

			return new Point(new_ptx, new_pty);
		}/// <summary>
		 /// This function moves a handle along an axis to a new location depending on constraint provided.
		 /// </summary>
		 /// <param name="inFixingAxis">axis along which the crop handle will move</param>
		 /// <param name="inPointX">new x value after change in aspect ratio</param>
		 /// <param name="inPointY">new y value after change in aspect ratio</param>
		 /// <param name="inLinePoint1">first vertex of the triangle formed with point</param>
		 /// <param name="inLinePoint2">second vertex of the triangle formed with point</param>
		void MoveSpecificCropHandle(FixingAxis inFixingAxis, ref double inPointX, ref double inPointY, Point inLinePoint1, Point inLinePoint2)
		{
			Point newPoint;
			Point cropBoxCorner = new Point();
			cropBoxCorner.X = inPointX;
			cropBoxCorner.Y = inPointY;
			newPoint = BringPointIntoLine(cropBoxCorner, inFixingAxis, inLinePoint1, inLinePoint2);
			inPointX = newPoint.X;
			inPointY = newPoint.Y;

		}
		/// <summary>
		/// This function is used to bring the point onto the line formed by two adjacent image corners. We first check if the point lies to the left of the line. If it doesn’t then we move the point along the diagonal of the crop box onto the line, keeping the aspect ratio the same.
		/// </summary>
		/// <param name="inPointX">new x value after change in aspect ratio</param>
		/// <param name="inPointY">new y value after change in aspect ratio</param>
		/// <param name="inLinePoint1">first vertex of the triangle formed with point</param>
		/// <param name="inLinePoint2">second vertex of the triangle formed with point</param>
		/// <param name="diagonalPointX">x coordinate of the point diagonally opposite to the point being manipulated</param>
		/// <param name="diagonalPoinY">y coordinate of the point diagonally opposite to the point being manipulated</param>
		void BringPointOntoLineKeepingAspectRatioSame(ref double inPointX, ref double inPointY, Point inLinePoint1, Point inLinePoint2, double diagonalPointX, double diagonalPoinY)
		{
			Point newPoint = new Point(), cropBoxCorner = new Point();
			cropBoxCorner.X = inPointX;
			cropBoxCorner.Y = inPointY;
			if (IfAreaNegative(cropBoxCorner, inLinePoint1, inLinePoint2))
				return;
			// Solves where the line from the dragged corner toward the opposite corner meets the
			// image edge, so the box keeps its shape; both slopes divide by x differences, so a
			// vertical edge or diagonal gives an infinite slope.
			double original_ratio = (inLinePoint2.Y - inLinePoint1.Y) / (inLinePoint2.X - inLinePoint1.X);
			double present_ratio = (diagonalPoinY - inPointY) / (diagonalPointX - inPointX);
			newPoint.X = (original_ratio * inLinePoint1.X - present_ratio * inPointX + inPointY - inLinePoint1.Y) / (original_ratio - present_ratio);
			newPoint.Y = (newPoint.X - inLinePoint1.X) * original_ratio + inLinePoint1.Y;
			inPointX = newPoint.X;
			inPointY = newPoint.Y;
		}
		/// <summary>
		/// This function is the main controller function for resizing the crop box or changing the aspect ratio, involves four cases for changing based on handle dragged which are top-left, top-right, bottom-left and bottom right. The edges to be taken straight are treated as four axes: up, right, bottom and left in the code.
		/// </summary>
		/// <param name="cropRect">crop rectangle to be resized</param>
		/// <param name="imageTopRight">screen location of top-right corner of the image</param>
		/// <param name="imageTopLeft">screen location of top-left corner of the image</param>
		/// <param name="imageBottomRight">screen location of bottom-right corner of the image</param>
		/// <param name="imageBottomLeft">screen location of bottom-left corner of the image</param>
		/// <param name="inAlongYAxis">Y axis, top to bottom</param>
		/// <param name="inAlongXAxis">X axis, left to right</param>
		/// <param name="theta">rotation angle of the image</param>
		/// <param name="cropBoxConstraint">cropbox constraint</param>
		void HandleResizingOfCropBox(ref Rect cropRect, Point imageTopRight, Point imageTopLeft, Point imageBottomRight, Point imageBottomLeft, CropSides inAlongYAxis, CropSides inAlongXAxis, 
			double theta, CropBoxManipulationConstraint cropBoxConstraint)
		{
			double[] y_coordinate = new double[2] { cropRect.Top, cropRect.Bottom };
			double[] x_coordinate = new double[2] { cropRect.Left, cropRect.Right };
			Point[] imagePoints = new Point[4] { imageTopLeft, imageTopRight, imageBottomRight, imageBottomLeft };
			//Given a direction of manipulation from a handle, the image edges to be fixed are determined by this set.
			int[] set;
			// The sign of theta picks which image edges bound each dragged corner; entries are
			// image corner indices, and an edge runs from corner (i + 1) % 4 to corner i, with
			// corners ordered top-left, top-right, bottom-right, bottom-left.
			if (theta > 0)
			{
				set = new int[] { 0, 1, 3, 2 };
			}
			else if (theta < 0)
			{
				set = new int[] { 3, 0, 2, 1 };
			}
			else if (inAlongYAxis == CropSides.Top)
				set = new int[] { 0, 0, 3, 1 };
			else
				set = new int[] { 3, 1, 2, 2 };

			double shiftx, shifty;
			shifty = cropRect.Height;
			shiftx = cropRect.Width;
			int whichSet;
			//Smaller version of resizing crop box with straighten angle.
			//For case of any arbitrary rotation, first align along first axis in the order as per above set.
			if (theta != 0)
			{
				// Index into set for the dragged corner: Top/Left count as 0 and Bottom/Right as
				// 1, so top-left gives 0, top-right 1, bottom-left 2 and bottom-right 3.
				whichSet = (int)inAlongYAxis * 2 + (int)inAlongXAxis;
				BringPointOntoLineKeepingAspectRatioSame(ref x_coordinate[(int)inAlongXAxis], ref y_coordinate[(int)inAlongYAxis], imagePoints[(set[whichSet] + 1) % 4], imagePoints[(set[whichSet]) % 4], x_coordinate[1 - (int)inAlongXAxis], y_coordinate[1 - (int)inAlongYAxis]);

				if (cropBoxConstraint == CropBoxManipulationConstraint.AspectRatioFixed)
				{
					if ((int)inAlongXAxis == (int)CropSides.Left)
						x_coordinate[1 - (int)inAlongXAxis] = shiftx + x_coordinate[0];
					else
						x_coordinate[1 - (int)inAlongXAxis] = x_coordinate[1] - shiftx;


					if ((int)inAlongYAxis == (int)CropSides.Top)
						y_coordinate[1 - (int)inAlongYAxis] = shifty + y_coordinate[0];
					else
						y_coordinate[1 - (int)inAlongYAxis] = y_coordinate[1] - shifty;
				}
			}
			// Width over height of the box after the first alignment; with a fixed aspect ratio
			// the later steps rebuild the opposite sides from this ratio, e.g. 300 wide by 200
			// high gives 1.5, so a height of 100 yields a width of 150.
			double original_ratio = (x_coordinate[1] - x_coordinate[0]) / (y_coordinate[1] - y_coordinate[0]);
			// Left + Right - inAlongXAxis is 1 - inAlongXAxis, so this picks the horizontally
			// opposite corner on the same top or bottom row as the dragged handle.
			whichSet = (int)CropSides.Left + (int)CropSides.Right - (int)inAlongXAxis;
			whichSet = (int)inAlongYAxis * 2 + whichSet;
			// Without a straighten angle an aspect-fixed box is clamped here too; its ratio is restored below.
			if (theta == 0 || cropBoxConstraint != CropBoxManipulationConstraint.AspectRatioFixed)
			{
				MoveSpecificCropHandle(FixingAxis.X_Axis, ref x_coordinate[(int)CropSides.Left + (int)CropSides.Right - (int)inAlongXAxis], ref y_coordinate[(int)inAlongYAxis], imagePoints[(set[whichSet] + 1) % 4], imagePoints[(set[whichSet]) % 4]);

			}

			if (cropBoxConstraint == CropBoxManipulationConstraint.AspectRatioFixed)
			{
				if ((int)CropSides.Left + (int)CropSides.Right - (int)inAlongXAxis == (int)CropSides.Left)
					x_coordinate[1 - ((int)CropSides.Left + (int)CropSides.Right - (int)inAlongXAxis)] = original_ratio * (y_coordinate[1] - y_coordinate[0]) + x_coordinate[0];
				else
					x_coordinate[1 - ((int)CropSides.Left + (int)CropSides.Right - (int)inAlongXAxis)] = x_coordinate[1] - original_ratio * (y_coordinate[1] - y_coordinate[0]);
			}
			//Code for opposite abscissa setting
			if (cropBoxConstraint != CropBoxManipulationConstraint.AspectRatioFixed)
			{
				MoveSpecificCropHandlePerpendicularToLine(ref x_coordinate[(int)CropSides.Left + (int)CropSides.Right - (int)inAlongXAxis], ref y_coordinate[(int)inAlongYAxis], imagePoints[(set[whichSet] + 1) % 4], imagePoints[(set[whichSet]) % 4]);
			}
			if (cropBoxConstraint == CropBoxManipulationConstraint.FixedSize)
			{
				//Take opposite x and opposite y shifted by width away from TOP-LEFT. 
				if ((int)CropSides.Left + (int)CropSides.Right - (int)inAlongXAxis == (int)CropSides.Left)
					x_coordinate[1 - ((int)CropSides.Left + (int)CropSides.Right - (int)inAlongXAxis)] = shiftx + x_coordinate[0];
				else
					x_coordinate[1 - ((int)CropSides.Left + (int)CropSides.Right - (int)inAlongXAxis)] = x_coordinate[1] - shiftx;

				if ((int)inAlongYAxis == (int)CropSides.Top)
					y_coordinate[1 - (int)inAlongYAxis] = shifty + y_coordinate[0];
				else
					y_coordinate[1 - (int)inAlongYAxis] = y_coordinate[1] - shifty;
			}
			whichSet = (int)inAlongXAxis;
			// Picks the vertically opposite corner, in the same column as the dragged handle but
			// on the other row.
			whichSet = (1 - (int)inAlongYAxis) * 2 + whichSet;
			if (theta == 0 || cropBoxConstraint != CropBoxManipulationConstraint.AspectRatioFixed)
			{
				MoveSpecificCropHandle(FixingAxis.Y_Axis, ref x_coordinate[(int)inAlongXAxis], ref y_coordinate[1 - (int)inAlongYAxis], imagePoints[(set[whichSet] + 1) % 4], imagePoints[(set[whichSet]) % 4]);

			}
			if (cropBoxConstraint == CropBoxManipulationConstraint.AspectRatioFixed)
			{
				if (1 - (int)inAlongYAxis == (int)CropSides.Top)
					y_coordinate[(int)inAlongYAxis] = (x_coordinate[1] - x_coordinate[0]) / original_ratio + y_coordinate[0];
				else
					y_coordinate[(int)inAlongYAxis] = y_coordinate[1] - (x_coordinate[1] - x_coordinate[0]) / original_ratio;
			}
			if (cropBoxConstraint != CropBoxManipulationConstraint.AspectRatioFixed)
			{
				MoveSpecificCropHandlePerpendicularToLine(ref x_coordinate[(int)inAlongXAxis], ref y_coordinate[1 - (int)inAlongYAxis], imagePoints[(set[whichSet] + 1) % 4], imagePoints[(set[whichSet]) % 4]);
			}
			if (cropBoxConstraint == CropBoxManipulationConstraint.FixedSize)
			{
				//Take the other x and y shifted by width and height away from the corner just clamped.
				if ((int)inAlongXAxis == (int)CropSides.Left)
					x_coordinate[1 - (int)inAlongXAxis] = shiftx + x_coordinate[0];
				else
					x_coordinate[1 - (int)inAlongXAxis] = x_coordinate[1] - shiftx;

				if (1 - (int)inAlongYAxis == (int)CropSides.Top)
					y_coordinate[(int)inAlongYAxis] = shifty + y_coordinate[0];
				else
					y_coordinate[(int)inAlongYAxis] = y_coordinate[1] - shifty;
			}

			cropRect.Y = y_coordinate[0];
			cropRect.Height = y_coordinate[1] - y_coordinate[0];
			cropRect.X = x_coordinate[0];
			cropRect.Width = x_coordinate[1] - x_coordinate[0];
		}
		/// <summary>
		/// This function initializes the locations of the image corners as displayed. The origin of this co-ordinates system is at the upper left corner of the UI Canvas area. The function is called from ReInitializeCropData.
		/// </summary>
		void InitializeImageCornerCorrespondingPointsOnCanvas()
		{
			double imageHeight, imageWidth;
			if (Math.Abs(mOrientationAngle) == 90)
			{
				imageHeight = mDisplayedImageWidth;
				imageWidth = mDisplayedImageHeight;
			}
			else
			{
				imageHeight = mDisplayedImageHeight;
				imageWidth = mDisplayedImageWidth;
			}
			// This is the image's top-left corner before scaling, not its centre; the image is
			// centred on the screen first, then scaled and rotated about the screen centre.
			Point centerOfImage = new Point((mScreenWidth - imageWidth) / 2, (mScreenHeight - imageHeight) / 2);


			mImageTopLeft.X = mImageBottomLeft.X = centerOfImage.X;
			mImageTopLeft.Y = mImageTopRight.Y = centerOfImage.Y;
			mImageBottomRight.X = mImageTopRight.X = imageWidth + centerOfImage.X;
			mImageBottomRight.Y = mImageBottomLeft.Y = imageHeight + centerOfImage.Y;

			// Scaling comes before rotation so the corners turn about the screen centre at the
			// displayed size.
			ScaleImageCorrespondingPoints(mScreenWidth / 2, mScreenHeight / 2, mScale, mScale);
			RotateImageCorrespondingPoints(mScreenWidth / 2, mScreenHeight / 2, Math.PI * mStraightenAngle / 180);
		}
		/// <summary>
		/// this function swaps the height and breadth of straight cut out of image as per orientation angle/flip factors.
		/// </summary>
		/// <param name="a">height of straight cut out of image</param>
		/// <param name="b">breadth of straight cut out of image</param>
		public void Swap(ref double a, ref double b)
		{
			// Swaps by addition and subtraction, so very large or very unequal values can lose
			// precision.
			a = a + b;
			b = a - b;
			a = a - b;
		}
		/// <summary>
		/// This function moves a point to a location on the line specified lying on perpendicular from the point to line
		/// </summary>
		/// <param name="inPointX">new x value</param>
		/// <param name="inPointY">new  y value</param>
		/// <param name="inLinePoint1">first vertex of the triangle formed with point</param>
		/// <param name="inLinePoint2">second vertex of the triangle formed with point</param>
		void MoveSpecificCropHandlePerpendicularToLine(ref double inPointX, ref double inPointY, Point inLinePoint1, Point inLinePoint2)
		{
			/*
			Notation:
			new_mCropBoxCorner = final adjusted location of the crop rectangle corner.
			*/
			Point new_mCropBoxCorner = new Point(), cropBoxCorner = new Point();
			cropBoxCorner.X = inPointX;
			cropBoxCorner.Y = inPointY;
			// A corner already inside is kept; otherwise it is dropped to the foot of the
			// perpendicular on the edge.
			if (IfAreaNegative(cropBoxCorner, inLinePoint1, inLinePoint2))
				new_mCropBoxCorner = cropBoxCorner;
			else
			{
				double deltay = inLinePoint2.Y - inLinePoint1.Y;
				// Foot of the perpendicular from the point to the edge; e.g. the edge (0,0)-(10,0)
				// and the point (4, 5) give x = 4.
				double deltax = inLinePoint2.X - inLinePoint1.X; new_mCropBoxCorner.X = (inLinePoint1.X * Math.Pow(deltay, 2) + inPointX * Math.Pow(deltax, 2) - deltay * deltax * (inLinePoint1.Y - inPointY)) / (Math.Pow(deltay, 2) + Math.Pow(deltax, 2));
				// When the edge is horizontal, y is taken from the edge line instead, since deltax
				// / deltay would divide by zero.
				if (deltay != 0)
					new_mCropBoxCorner.Y = (deltax / deltay) * (inPointX - new_mCropBoxCorner.X) + inPointY;
				else
					new_mCropBoxCorner.Y = deltay / deltax * (new_mCropBoxCorner.X - inLinePoint1.X) + inLinePoint1.Y;
			}
			inPointX = new_mCropBoxCorner.X;
			inPointY = new_mCropBoxCorner.Y;

		}
	}
}
