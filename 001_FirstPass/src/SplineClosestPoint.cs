using UnityEngine;
using System;

/// <summary>
/// Finds the point on a cubic Bezier nearest to a test point. (B(t)-P)·B'(t)=0 is a degree-5
/// polynomial in t. Its roots are found by subdividing its Bezier form.
/// </summary>
public class SplineClosestPoint {

	private class Point2 {
		public double x, y;

		public Point2() { }
		public Point2(double x, double y) {
			this.x = x;
			this.y = y;
		}

		public static Point2 operator -(Point2 p1, Point2 p2) {
			return new Point2(p1.x - p2.x,p1.y - p2.y);
		}

		public static Point2 operator *(Point2 p1, float scale) {
			return new Point2(p1.x * scale,p1.y * scale);
		}
	};

	/// <summary>
	/// 64 halvings shrink the parameter interval to 2^-64 of the original.
	/// </summary>
	static int MAXDEPTH = 64;		/*  Maximum depth for recursion 	*/
	/// <summary>
	/// Maximum width, in t, of the root bracket before a control polygon counts as flat.
	/// </summary>
	static float EPSILON = 0.0001f;			/*  Flatness control value		*/
	static int DEGREE = 3;		/*  Cubic Bezier curve		*/
	/// <summary>
	/// Degree 3 times its derivative's degree 2 gives 3 + 2 = 5.
	/// </summary>
	static int W_DEGREE = 5;	/* Degree of		eqn to find roots of */

	/// <summary>
	/// Reads V[0] to V[3], so bezierPoints needs at least four entries. The parameter t found is
	/// discarded.
	/// </summary>
	public static Vector2 ClosestPoint (Vector2[] bezierPoints, Vector2 testPoint){
		double t = 0;
		Vector2 pointOnCurve = NearestPointOnCurve (testPoint, bezierPoints, ref t);

		return pointOnCurve;
	}

	public static void Test(){
		Vector2[] V = new Vector2[4];
		V [0] = new Vector2 (0, 0);
		V [1] = new Vector2 (1, 2);
		V [2] = new Vector2 (3, 3);
		V [3] = new Vector2 (4, 2);
		Vector2 P = new Vector2 (3.5f, 2);
		Vector2 pointOnCurve;
		double t = 0;
		pointOnCurve = NearestPointOnCurve (P, V, ref t);
		IxnonexDebug.Log ("pointOnCurve : ["+pointOnCurve.x + "," + pointOnCurve.y + "]");
	}

	private static Vector2 NearestPointOnCurve(Vector2 P, Vector2[] V, ref double t) {  
		Vector2[] w;      								/* Ctl pts for 5th-degree eqn    */  
		double[] t_candidate = new double[W_DEGREE];		/* Possible roots		 */  
		int n_solutions;							/* Number of roots found		 */  

		/* Convert problem to 5th-degree Bezier form		*/  
		w = ConvertToBezierForm(P, V);  

		/* Find all possible roots of 5th-degree equation */  
		n_solutions = FindRoots(w, W_DEGREE, ref t_candidate, 0);  

		/* Compare to ends of curve */
		double distSqr;
		Vector2 pt;
		Vector2 distVec;
		double tempDistSqr;

		// The t = 0 endpoint is the baseline. Comparisons are strict, so on a tie the earlier
		// candidate wins.
		distVec = P - V[0]; //start
		distSqr = distVec.SqrMagnitude();
		t = 0d;

		for (int i = 0; i < n_solutions; i++) {
			pt = Bezier (V, DEGREE, t_candidate [i]);
			distVec = P - pt;
			tempDistSqr = distVec.SqrMagnitude();
			if (tempDistSqr < distSqr) {
				distSqr = tempDistSqr;
				t = t_candidate [i];
			}
		}

		/* Check end*/
		distVec = P - V[DEGREE];
		tempDistSqr = distVec.SqrMagnitude();

		if (tempDistSqr < distSqr) {
			distSqr = tempDistSqr;
			t = 1;
		}

		IxnonexDebug.Log ("t:"+t);

		/*  Return the point on the curve at parameter value t*/
		return Bezier (V, DEGREE, t);
	}  

	private static Vector2[]  ConvertToBezierForm(Vector2 P, Vector2[] V) {  
		int 	i, j, k, m, n, ub, lb;     	/* Index variables	*/  
		int 	row, column;

		Vector2[]   c;         					/* V(i) - P		*/  
		Vector2[]   d;        	 				/* V(i+1) - V(i)	*/  
		Vector2[] w;								/* Ctl pts of 5th-degree curve */  
		double[,]  cdTable;	/* Dot product of c, d		*/  
		// Entry z[j,i] is C(2,j)·C(3,i)/C(5,i+j), which weights products of degree-2 and degree-3
		// Bernstein terms. Example: z[1,2] = 2·3/10 = 0.6.
		double[,] z = new double[,] {		        /* Precomputed "z" for cubics	*/  
			{1.0, 0.6, 0.3, 0.1},
			{0.4, 0.6, 0.6, 0.4},
			{0.1, 0.3, 0.6, 1.0}
		};

		/*Determine the c's -- these are vectors created by subtracting point P from each of the control points	*/  
		c = new Vector2[DEGREE + 1];  
		for (i = 0; i <= DEGREE; i++) {  
			c[i] = V[i] - P;  
		}  

		/*Determine the d's -- these are vectors created by subtracting each control point from the next	*/  
		d = new Vector2[DEGREE];  
		for (i = 0; i <= DEGREE - 1; i++) {  
			// The derivative of a cubic Bezier has control points 3·(V[i+1]-V[i]).
			d[i] = (V[i + 1] - V[i]) * 3.0f;  
		}  

		/*Create the c,d table -- this is a table of dot products of the c's and d's		 */  
		cdTable = new double[3, 4];  
		for (row = 0; row <= DEGREE - 1; row++) {  
			for (column = 0; column <= DEGREE; column++) {  
				cdTable[row, column] = Vector2.Dot(d[row], c[column]);  
			}  
		}  


		/*	Now, apply the z's to the dot products, on the skew diagonal*/
		 //Also, set up the x-values, making these "points"	  
		w = new Vector2[W_DEGREE + 1];  
		// Setting x to i/5 makes each x on the control polygon equal to t, so x-intercepts are
		// parameter values. Example: w[2].x = 0.4.
		for (i = 0; i <= W_DEGREE; i++) {  
			w[i].y = 0.0f;  
			w[i].x = (float)(i) / (float)(W_DEGREE);  
		}  

		n = DEGREE;  
		m = DEGREE - 1;  
		// Each pair i, j adds to coefficient i+j. lb and ub keep i within 0..3 and j within 0..2
		// for each k from 0 to 5.
		for (k = 0; k <= n + m; k++) {  
			lb = Mathf.Max( 0, k - m);  
			ub = Mathf.Min( k, n);  
			for (i = lb; i <= ub; i++) {  
				j = k - i;  
				w[i + j].y += (float)(cdTable[j, i] * z[j, i]);  
			}  
		}  

		return (w);  
	}  

	/// <summary>
	/// Writes the roots into t in ascending x order and returns how many there are. Left roots are
	/// copied before right ones.
	/// </summary>
	private static int FindRoots(Vector2[] w, int degree, ref double[] t, int depth) {  
		int i;  
		Vector2[] Left = new Vector2[W_DEGREE + 1];		/* New left and right 		*/  
		Vector2[] Right = new Vector2[W_DEGREE + 1];	/* control polygons			*/  
		int left_count, right_count;			/* Solution count from		*/  
		double[] left_t = new double[W_DEGREE + 1];		/* respective left and right*/  
		double[] right_t = new double[W_DEGREE + 1];		/* halves						*/  

		// The curve cannot cross zero more often than its control polygon's y values change sign.
		// So 0 means no root here, 1 means at most one, and more means subdivide.
		switch (CrossingCount(w, degree)) {
		case 0:
			  /*No solutions here*/
			return 0;
		case 1:
			  /* Unique solution	  */  
			/* Stop recursion when the tree is deep enough	*/  
			/* 	if deep enough, return 1 solution at midpoint  */  
			if (depth >= MAXDEPTH) {  
				// At the depth limit the root is taken as the middle of this piece's x range.
				t [0] = (w [0].x + w [W_DEGREE].x) / 2.0d;  
				return (1);  
			}  
			if (ControlPolygonFlatEnough(w, degree)) {  
				t [0] = ComputeXIntercept(w, degree);
				return (1);  
			}  
			break;  
		}  

		/*Otherwise, solve recursively after subdividing control polygon		*/  
		Bezier(w, degree, 0.5d, ref Left, ref Right);
		left_count  = FindRoots(Left,  degree, ref left_t,  depth + 1);   
		right_count = FindRoots(Right, degree, ref right_t, depth + 1);  


		/* Gather solutions together  */ 
		for (i = 0; i < left_count; i++) {  
			t[i] = left_t[i];  
		}  
		for (i = 0; i < right_count; i++) {  
			t[i+left_count] = right_t[i];  
		}  

		/* Send back total number of solutions  */ 
		return (left_count + right_count);  
	}  

	private static int CrossingCount(Vector2[] V, int degree) {  
		int i;  
		int n_crossings = 0;	/*  Number of zero-crossings	*/  
		int sign, sign_old;		/*  Sign of coefficients	*/  
		// Mathf.Sign returns 1 for zero, so zero coefficients count as positive.
		sign = sign_old = (int)Mathf.Sign(V[0].y);  
		for (i = 1; i <= degree; i++) {
			sign = (int)Mathf.Sign(V[i].y);
			if (sign != sign_old) {
				n_crossings++;
			}  
			sign_old = sign;  
		}  
		return n_crossings;
	}  

	/// <summary>
	/// Bounds the inner control points between two lines parallel to the chord. Their x-axis
	/// intercepts bracket the root, and the polygon is flat when that bracket is narrower than
	/// EPSILON.
	/// </summary>
	private static bool ControlPolygonFlatEnough(Vector2[] V, int degree) {  
		int i;			/* Index variable */  
		double dx;  	/* Point to line */ 

		/* The intersect with x axis variable */
		double det, invDet;
		double intercept_1, intercept_2;
		double left_intercept, right_intercept;
		double L10, L11, L12, L20, L21, L22;
		/* End of var */

		double max_distance_above;  
		double max_distance_below;  
		double error;		/*  Precision of root  */  

		/* These values are used for computing x-intercepts	*/  
		double a10 = V[0].y - V[degree].y;		/* Coefficients of implicit */  
		double a11 = V[degree].x - V[0].x;		/* eqn for line from V[0]-V[deg]	   */  
		double a12 = V[0].x * V[degree].y - V[degree].x * V[0].y; 

		max_distance_above = max_distance_below = 0.0;  

		for (i = 1; i < degree; i++) {  
			/* Find coordinates for each control point	*/  
			dx = a10 * V[i].x + a11 * V[i].y + a12;  

			if (dx > max_distance_above) 
				max_distance_above = dx;  
			else if (dx < max_distance_below) 
				max_distance_below = dx;  
		}  

		/*  Implicit equation for the x axis */
		L20 = 0.0d;
		L21 = 1.0d;
		L22 = 0.0d;

		/*  Intercept of the line above the control polygon */
		L10 = a10;
		L11 = a11;
		L12 = a12 - max_distance_above;
		// With the x axis as L2, det reduces to -a10.
		det = L20 * L11 - L10 * L21;
		invDet = 1.0d / det;
		intercept_1 = (L21 * L12 - L11 * L22) * invDet;

		/*  Intercept of the line below the control polygon */
		L10 = a10;
		L11 = a11;
		L12 = a12 - max_distance_below;
		det = L20 * L11 - L10 * L21;
		invDet = 1.0d / det;
		intercept_2 = (L21 * L12 - L11 * L22) * invDet;

		/*  Compute upper and lower bounds for the root */
		left_intercept = Mathf.Min((float)intercept_1, (float)intercept_2);
		right_intercept = Mathf.Max((float)intercept_1, (float)intercept_2);

		error = right_intercept - left_intercept;

		/*  Compare intercepts of the top and bottom of the control polygon */
		return error < EPSILON ? true : false; 
	}  

	/*
	 *  ComputeXIntercept :
	 *	Compute intersection of chord from first control point to last
	 *  	with 0-axis.
	 * Parameters:
	 *		degree:	degree of curve
	 */
	/* returns double X-Intercept */
	private static double ComputeXIntercept(Vector2[] V, int degree) {  
		double XLK, YLK, XNM, YNM, XMK, YMK;  
		double det, detInv, X;  
		double S;  

		XLK = 1.0d - 0.0f;  
		YLK = 0.0d - 0.0f;  
		XNM = V[degree].x - V[0].x;  
		YNM = V[degree].y - V[0].y;  
		XMK = V[0].x - 0.0f;  
		YMK = V[0].y - 0.0f;  

		det = XNM * YLK - YNM * XLK;  
		detInv = 1.0d / det;  

		S = (XNM * YMK - YNM * XMK) * detInv;  
		X = 0.0f + XLK * S;  

		return (X);  
	}  

	/*
		*  Bezier :
		*	Evaluate a Bezier curve at a particular parameter value
		* 
		* Parameters:
		*		degree:	 Degree of bezier curve
		*		V:		 Control pts
		*		t:		 Parameter value
		*/
	public static Vector2 Bezier(Vector2[] V, int degree, double t) {  
		int 	k, i;  
		Vector2[,] Vtemp;		/* Local copy of control points		*/  

		/* Copy control points	*/  
		Vtemp = new Vector2[W_DEGREE+1,W_DEGREE+1];  
		for (i = 0; i <= degree; i++) {  
			Vtemp [0, i] = V [i];  
		}  

		/*  Triangle computation	*/  
		for (k = 1; k <= degree; k++) {  
			for (i = 0; i <= degree - k; i++) {  
				Vtemp[k,i].x = (float)((1.0f - t) * Vtemp[k-1,i].x + t * Vtemp[k-1,i+1].x);  
				Vtemp[k,i].y = (float)((1.0f - t) * Vtemp[k-1,i].y + t * Vtemp[k-1,i+1].y);  
			}  
		}  

		return (Vtemp[degree,0]);  
	}  

	/*
	 *  Bezier :
	 *	Evaluate a Bezier curve at a particular parameter value
	 *      Fill in control points for resulting sub-curves "Left" and
	 *      "Right".
	 * 
	 * Parameters:
	 *		degree:	 Degree of bezier curve
	 *		V:		 Control pts
	 *		t:		 Parameter value
	 */
	private static Vector2 Bezier(Vector2[] V, int degree, double t, ref Vector2[] Left, ref Vector2[] Right) {  
		int 	k, i;  
		Vector2[,] Vtemp;		/* Local copy of control points		*/  

		/* Copy control points	*/  
		Vtemp = new Vector2[W_DEGREE+1,W_DEGREE+1];  
		for (i = 0; i <= degree; i++) {  
			Vtemp [0, i] = V [i];  
		}  

		/*  Triangle computation	*/  
		for (k = 1; k <= degree; k++) {  
			for (i = 0; i <= degree - k; i++) {  
				Vtemp[k, i].x = (float)((1.0f - t) * Vtemp[k - 1, i].x + t * Vtemp[k - 1, i + 1].x);  
				Vtemp[k, i].y = (float)((1.0f - t) * Vtemp[k - 1, i].y + t * Vtemp[k - 1, i + 1].y);  
			}  
		}  

		/* Copy Left control points	*/  
		for (i = 0; i <= degree; i++) {  
			Left[i] = Vtemp[i, 0];  
		}  
		/* Copy Right control points	*/  
		for (i = 0; i <= degree; i++) {  
			Right[i] = Vtemp[degree-i, i];  
		}  


		return (Vtemp[degree,0]);  
	}  
}
