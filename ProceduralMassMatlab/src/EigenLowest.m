function [V, D] = EigenLowest(X, N)
% EigenLowest  The N lowest eigenpairs of the symmetric matrix X (all of them when N is 0):
% eigenvectors as the columns of V and eigenvalues, ascending, in the column vector D.
[V, L] = eig((X + X') / 2);
[D, order] = sort(diag(L));
V = V(:, order);
if N > 0
  V = V(:, 1:N);
  D = D(1:N);
end
end
