/*
 * Loads one image record from the solution database, identified by an image library id and an
 * image number. A caller fills Request, calls Execute, then reads Response. Execute opens a
 * solution connection, passes both request values to ImageItemRecord.LoadFromSolution, stores what
 * it returns in Response.Image and sets Success. The request and response objects are created once
 * in the constructor, and each Execute overwrites Image.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Images;

namespace Velvizo.ModelerEngine.Commands.Images
{
    public sealed class LoadImage : ICommand
    {
        private readonly Service _service;

        #region Inputs first.

        private readonly RequestInfo _request;

        public RequestInfo Request => _request;

        #endregion
        #region Then outputs.

        private readonly ResponseInfo _response;

        public ResponseInfo Response => _response;

        #endregion
        #region Methods.

        /// <summary>
        /// Returns the same ResponseInfo instance as Response, typed as IResponse.
        /// </summary>
        public IResponse GetResponse() => Response;

        /// <summary>
        /// Being internal, the constructor can only be called from within this assembly; the
        /// service is kept only so Execute can open a solution connection.
        /// </summary>
        internal LoadImage(Service service)
        {
            _request = new RequestInfo();
            _response = new ResponseInfo();
            _service = service;
        }

        public void Execute()
        {
            // The connection is disposed when the block ends, even if the load throws. In that
            // case Success is never set and stays false on a fresh command.
            using (var c = _service.OpenSolution())
            {
                Response.Image = ImageItemRecord.LoadFromSolution(c, Request.ImageLibId, Request.ImageNbr);
                // Success is set to true after the load returns, whatever value it stored in
                // Image.
                Response.Success = true;
            }
        }

        #endregion
        #region Inner classes.

        public class RequestInfo
        {
            private long _imageLibId;

            public long ImageLibId
            {
                get => _imageLibId;
                set => _imageLibId = value;
            }

            private int _imageNbr;

            public int ImageNbr
            {
                get => _imageNbr;
                set => _imageNbr = value;
            }

        }

        public class ResponseInfo : IResponse
        {
            private ImageItemRecord _image;

            public ImageItemRecord Image
            {
                get => _image;
                set => _image = value;
            }

            private bool _success;

            /// <summary>IResponse. </summary>
            public bool Success
            {
                get => _success;
                set => _success = value;
            }

            private string _userErrorMessage;

            /// <summary>IResponse. </summary>
            public string UserErrorMessage
            {
                get => _userErrorMessage;
                set => _userErrorMessage = value;
            }
        }

        #endregion
    }
}
