/*
 * Pools Farseer physics geoms by shape so they can be reused instead of rebuilt. A loan looks up
 * the reserve stack for the requested shape and pops a pooled geom, reattaching it to the caller's
 * body. If none is pooled, it creates a new geom through the geom factory and records which shape
 * it was made for. Returning a geom pushes it back onto its stack, resets its friction,
 * restitution and collision settings, and parks it on a private holding body. One shared instance
 * is created on first access.
 */
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;

namespace Telveza.Utilities
{
    //a bank of geomboxes available for use.  Anything that loans some should return it when no longer usefull.
    public class GeomBank
    {
        protected Body bankBody;

        protected static GeomBank instance;
        /// <summary>
        /// Maps each geom the bank has created to its shape key, so ReturnGeom can find the right
        /// stack without being told the shape.
        /// </summary>
        protected IDictionary<Geom, GeomRequest> requestMap = new Dictionary<Geom, GeomRequest>();
        /// <summary>
        /// GeomRequest is a struct, so its default equality compares w, h and rectangular by value:
        /// any two requests for a 2 by 3 rectangle reach the same stack.
        /// </summary>
        protected IDictionary<GeomRequest, System.Collections.Generic.Stack<Geom>> reserve=new Dictionary<GeomRequest,System.Collections.Generic.Stack<Geom>>();
        protected IDictionary<Geom, object> loans = new Dictionary<Geom, object>(); //records who has what loaned out. Mostly useful for debugging.

        public static GeomBank Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GeomBank();
                }
                return instance;
            }
        }

        private GeomBank()
        {
            bankBody = new Body();
        }

        public Geom LoanRectangularGeom(Object loanedTo, Body body, float w, float h)
        {
            GeomRequest request = new GeomRequest();
            request.w = w;
            request.h = h;
            request.rectangular = true;

            Geom retGeom;
            Stack<Geom> stack;
            if (reserve.ContainsKey(request))
            {
                stack = reserve[request];
                if (stack.Count > 0)
                {
                    retGeom = stack.Pop();
                    retGeom.SetBody(body);
                    loans.Add(retGeom, loanedTo);
                    return retGeom;
                }
            }
            else
            {
                stack = new Stack<Geom>();
                // The new stack starts empty and is only filled by ReturnGeom; the geom created
                // below goes straight out on loan.
                reserve.Add(request, stack);
            }
            //no suitable geom available, make one.
            retGeom = GeomFactory.Instance.CreateRectangleGeom(body, w, h);
            requestMap.Add(retGeom, request);
            loans.Add(retGeom, loanedTo);
            return retGeom;
        }

        public Geom LoanCircleGeom(Object loanedTo, Body body, float radius, int nEdges)
        {
            GeomRequest request = new GeomRequest();
            // A circle reuses the rectangle fields, with radius in w and the edge count in h.
            request.w = radius;
            request.h = nEdges;
            // This flag keeps a circle of radius 2 with 3 edges from sharing a stack with a 2 by 3
            // rectangle.
            request.rectangular = false;

            Geom retGeom;
            Stack<Geom> stack;
            if (reserve.ContainsKey(request))
            {
                stack = reserve[request];
                if (stack.Count > 0)
                {
                    retGeom = stack.Pop();
                    retGeom.SetBody(body);
                    loans.Add(retGeom, loanedTo);
                    return retGeom;
                }
            }
            else
            {
                stack = new Stack<Geom>();
                reserve.Add(request, stack);
            }
            //no suitable geom available, make one.
            retGeom = GeomFactory.Instance.CreateCircleGeom(body, radius, nEdges);
            requestMap.Add(retGeom, request);
            loans.Add(retGeom, loanedTo);
            return retGeom;
        }

        /// <summary>
        /// Only geoms made by this bank have a requestMap entry; for any other geom the lookup
        /// throws before anything changes.
        /// </summary>
        public void ReturnGeom(Geom geom)
        {
            //The use of this depends on restitutionCo and all that other stuff being the same for future stuff
            GeomRequest request = requestMap[geom];
            Stack<Geom> stack = reserve[request];
            stack.Push(geom);
            loans.Remove(geom);
            geom.FrictionCoefficient = 0;
            geom.RestitutionCoefficient = 0;
            geom.CollisionGroup = 0;
            geom.CollidesWith = CollisionCategories.All;
            geom.CollisionCategories = CollisionCategories.All;
            geom.CollisionEnabled = true;
            // Moving the geom onto the bank's own body detaches it from the borrower's body until
            // the next loan calls SetBody again.
            geom.SetBody(bankBody);
        }

        /// <summary>
        /// Shape key for the reserve; rectangles store width and height, circles store radius and
        /// edge count.
        /// </summary>
        protected struct GeomRequest
        {
            public float w;
            public float h;
            public bool rectangular;
        }
    }
}
