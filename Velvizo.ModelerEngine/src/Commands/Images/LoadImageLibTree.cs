/*
 * Loads the image tree of one image library without its binaries and, if asked, narrows it to
 * icons. Execute opens a solution connection and calls ImageLibTree.LoadImageWithoutBinaries with
 * the requested library id. If OnlyIcons is set, it then calls FilterIconsOnly on the loaded tree
 * before marking Success. Callers set Request, run Execute, then read Response.Result.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Images;

namespace Velvizo.ModelerEngine.Commands.Images
{
    public sealed class LoadImageLibTree : ICommand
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

        public IResponse GetResponse() => Response;

        internal LoadImageLibTree(Service service)
        {
            _request = new RequestInfo();
            _response = new ResponseInfo();
            _service = service;
        }

        public void Execute()
        {
            // Both the load and the optional filter run while the connection is open; the
            // connection is disposed even if either call throws.
            using (var c = _service.OpenSolution())
            {
                Response.Result = ImageLibTree.LoadImageWithoutBinaries(c, Request.ImageLibId);
                // When OnlyIcons is false, the tree is returned exactly as loaded.
                if (Request.OnlyIcons)
                {
                    Response.Result.FilterIconsOnly();
                }
                // This line is reached only if the load and the optional filter both finish
                // without throwing; otherwise Success keeps its previous value.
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

            private bool _onlyIcons;

            /// <summary>
            /// Defaults to false, so without setting it the response holds the tree as loaded.
            /// </summary>
            public bool OnlyIcons
            {
                get => _onlyIcons;
                set => _onlyIcons = value;
            }
        }

        public class ResponseInfo : IResponse
        {
            private ImageLibTree _result;

            public ImageLibTree Result
            {
                get => _result;
                set => _result = value;
            }

            private bool _success;

            /// <summary>Gets or sets a value indicating success or failure.</summary>
            public bool Success
            {
                get => _success;
                set => _success = value;
            }

            private string _userErrorMessage;

            public string UserErrorMessage
            {
                get => _userErrorMessage;
                set => _userErrorMessage = value;
            }
        }

        #endregion
    }
}
