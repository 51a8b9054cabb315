// Host macros: the controller waits at each TOOLCHANGE n of a part file until macro n continues it.
function scriptLoaded() {
    ncPOD.log("macros.js loaded");
}

function macro1() {
    ncPOD.continueFromWait();
}

function macro2() {
    ncPOD.continueFromWait();
}
